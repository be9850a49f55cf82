// Stand-in for NGUI's UIInput (NGUI 2.x): a text field; holds its text and, on Enter while selected, sends it to eventReceiver's functionName.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>
	/// Receives functionName(text) on submit; the input's own object when null.
	/// </summary>
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";

	string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	/// <summary>
	/// Whether the field has the UI focus (is UICamera.selectedObject).
	/// </summary>
	public bool selected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (value) UICamera.selectedObject = gameObject;
			else if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
		}
	}

	// Enter, while the field has the focus, submits it.
	void Update ()
	{
		if (selected && Input.GetKeyDown(KeyCode.Return)) Submit();
	}

	// Gives up the focus, then sends the text (so the receiver may take the focus back).
	void Submit ()
	{
		string submitted = mText;
		selected = false;
		GameObject target = (eventReceiver != null) ? eventReceiver : gameObject;
		target.SendMessage(functionName, submitted, SendMessageOptions.DontRequireReceiver);
	}
}
