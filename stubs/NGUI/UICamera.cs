// Stand-in for NGUI's UICamera (NGUI 2.x): the UI event system's shared state - the selected and hovered objects and whether a text input has focus.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>
	/// The object under the mouse, as the UI last saw it.
	/// </summary>
	static public GameObject hoveredObject;

	/// <summary>
	/// Frame number on which UI input is to be skipped.
	/// </summary>
	static public int skipInputThisFrame = -1;

	static GameObject mSel;

	/// <summary>
	/// The object that has the UI focus. Changing it sends OnSelect(false) to the old one and
	/// OnSelect(true) to the new one.
	/// </summary>
	static public GameObject selectedObject
	{
		get { return mSel; }
		set
		{
			if (mSel == value) return;
			GameObject old = mSel;
			mSel = value;
			if (old != null) old.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			if (mSel != null) mSel.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// True while the selected object is an enabled text input.
	/// </summary>
	static public bool inputHasFocus
	{
		get
		{
			if (mSel == null) return false;
			UIInput input = mSel.GetComponent<UIInput>();
			return input != null && input.enabled;
		}
	}
}
