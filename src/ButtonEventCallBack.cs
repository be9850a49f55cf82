/*
 * Forwards NGUI click and select events as SendMessage calls to a configured target, passing
 * either an origin object or a string parameter, and holds both back while an attached checkbox is
 * checked.
 */
using UnityEngine;

// callback for buttons on generic elements
public class ButtonEventCallBack : MonoBehaviour {

	public GameObject target;
	public string functionName;
    public GameObject origin;
    public string param;
    public string selectFunctionName;
    public UICheckbox checkbox;

    private void Awake()
    {
        checkbox = GetComponent<UICheckbox>();
    }

	public void OnClick()
	{
        // A missing checkbox counts as unchecked, so plain buttons always forward their click.
        if (checkbox == null || checkbox.isChecked == false)
        {
		    // origin wins over param whenever it is set.
		    if (origin != null)
		    {
				target.SendMessage(functionName, origin);
		    }
		    else
		    {
				target.SendMessage(functionName, param);
		    }
        }
	}

    public void OnSelect()
    {
        // Select events are forwarded only under gamepad input and only when a select message name
        // has been given.
        if (!string.IsNullOrEmpty(selectFunctionName)
            && XInput.inputType == XInput.InputType.GAMEPAD)
        {
            if (checkbox == null || checkbox.isChecked == false)
            {
                Debug.Log("select: " + selectFunctionName);

                if (origin != null)
                {
                    target.SendMessage(selectFunctionName, origin);
                }
                else
                {
                    target.SendMessage(selectFunctionName, param);
                }
            }
        }
    }

    /// <summary>
    /// Neither overload clears the field the other one sets, so an origin left by an earlier call
    /// still takes precedence over a param set here.
    /// </summary>
    public void SetEventCallBack(GameObject _target, string _functionName, string _selectCallback, string _param)
    {
        target = _target;
        functionName = _functionName;
        selectFunctionName = _selectCallback;
        param = _param;
    }

    public void SetEventCallBack(GameObject _target, string _functionName, string _selectCallback, GameObject _origin)
    {
        target = _target;
        functionName = _functionName;
        selectFunctionName = _selectCallback;
        origin = _origin;
    }
}
