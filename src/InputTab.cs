using UnityEngine;

public class InputTab : MonoBehaviour {

    public UIInput next;
    private UIInput input;

    private void Awake()
    {
        input = GetComponent<UIInput>();
    }

    /// <summary>
    /// next must be assigned; Tab is read on key release so the newly selected input does not also
    /// see it.
    /// </summary>
    void Update()
    {
        if (input.selected && Input.GetKeyUp(KeyCode.Tab))
        {
            input.selected = false;
            next.selected = true;

        }    
    }
}
