using UnityEngine;

public class DebugCustomise : MonoBehaviour 
{
    public bool showing = false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    
    /// <summary>
    /// Both Hide and Cancel only clear the showing flag.
    /// </summary>
    void Hide()
    {
        showing = false;
    }
    
    void Cancel()
    {
        showing = false;
    }
}
