using UnityEngine;

public class InputTab : MonoBehaviour {

    public UIInput next;
    private UIInput input;
    private static int tabFrame = -1;

    private void Awake()
    {
        input = GetComponent<UIInput>();
    }

    /// <summary>
    /// next must be assigned; Tab is read on key release and handled once per frame so the newly
    /// selected input does not also see it.
    /// </summary>
    void Update()
    {
        if (input.selected && Input.GetKeyUp(KeyCode.Tab) && tabFrame != Time.frameCount)
        {
            tabFrame = Time.frameCount;
            input.selected = false;
            next.selected = true;

        }    
    }
}
