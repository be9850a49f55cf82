/*
 * Applies the same rule as the plain gamepad toggle, plus the condition that selectedObject is the
 * object NGUI currently has selected, so the contents show only for the focused control under
 * gamepad input.
 */
using UnityEngine;


public class NNGamepadSelected : MonoBehaviour
{
    public GameObject selectedObject;
    public GameObject contents;
 
    public bool onlyIfMaster = false;

    private bool _active = true;

    private void Update()
    {
        var active = XInput.inputType == XInput.InputType.GAMEPAD && (selectedObject == UICamera.selectedObject);

        if (onlyIfMaster)
        {
            if (!NetworkManager.isMaster && NetworkManager.connected)
            {
                active = false;
            }
        }

        // Only changes call SetActive, sparing a call every frame.
        if (active != _active)
        {
            NGUITools.SetActive(contents, active);
            _active = active;
        }
    }
}
