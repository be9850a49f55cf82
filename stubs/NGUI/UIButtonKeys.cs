// Stand-in for NGUI's UIButtonKeys (NGUI 2.x): key navigation between buttons; an arrow key moves the UI selection to the linked button.
using UnityEngine;

public class UIButtonKeys : MonoBehaviour
{
	public UIButtonKeys selectOnUp;
	public UIButtonKeys selectOnDown;
	public UIButtonKeys selectOnLeft;
	public UIButtonKeys selectOnRight;

	void OnKey (KeyCode key)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		UIButtonKeys next = null;
		switch (key)
		{
			case KeyCode.UpArrow:		next = selectOnUp; break;
			case KeyCode.DownArrow:		next = selectOnDown; break;
			case KeyCode.LeftArrow:		next = selectOnLeft; break;
			case KeyCode.RightArrow:	next = selectOnRight; break;
		}
		if (next != null) UICamera.selectedObject = next.gameObject;
	}
}
