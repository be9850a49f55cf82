/*
 * Shows its contents only while the gamepad is the active input; with onlyIfMaster it also hides
 * them for a connected client that is not master.
 */
using UnityEngine;


public class NNGamepad : MonoBehaviour
{
    public GameObject selectedObject;
    public GameObject contents;
 
    public bool onlyIfMaster;

    private bool _active = true;

    private void Update()
    {
        var active = XInput.inputType == XInput.InputType.GAMEPAD;

        if (onlyIfMaster)
        {
            if (!NetworkManager.isMaster && NetworkManager.connected)
            {
                active = false;
            }
        }

        // SetActive runs only on a change; _active starts true, so a first frame that evaluates
        // false hides the contents.
        if (active != _active)
        {
            NGUITools.SetActive(contents, active);
            _active = active;
        }
    }
}
