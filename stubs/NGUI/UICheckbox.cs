// Stand-in for NGUI's UICheckbox (NGUI 2.x): a toggle; a click flips it, radio buttons under one root uncheck each other, and a change is sent to eventReceiver's functionName.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
	/// <summary>
	/// Checkboxes with the same root form a radio group: checking one unchecks the others, and a
	/// click does not uncheck a checked one.
	/// </summary>
	public Transform radioButtonRoot;

	/// <summary>
	/// Receives functionName(isChecked) when the state changes.
	/// </summary>
	public GameObject eventReceiver;
	public string functionName = "OnActivate";

	bool mChecked = false;

	public bool isChecked
	{
		get { return mChecked; }
		set { Set(value); }
	}

	void OnClick ()
	{
		if (!enabled) return;
		if (radioButtonRoot == null || !mChecked) isChecked = !mChecked;
	}

	void Set (bool state)
	{
		if (mChecked == state) return;

		if (state && radioButtonRoot != null)
		{
			foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>())
			{
				if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false);
			}
		}

		mChecked = state;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
	}
}
