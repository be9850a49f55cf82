// Stand-in for NGUI's UIDraggablePanel (NGUI 2.x): a panel whose contents are dragged; a drag moves it and onDragFinished is called when the press that dragged it ends.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished ();

	public OnDragFinished onDragFinished;

	bool mDragged = false;

	void OnDrag (Vector2 delta)
	{
		if (!enabled) return;
		transform.localPosition += new Vector3(delta.x, delta.y, 0f);
		mDragged = true;
	}

	void OnPress (bool isPressed)
	{
		if (!enabled) return;
		if (isPressed)
		{
			mDragged = false;
		}
		else if (mDragged)
		{
			mDragged = false;
			if (onDragFinished != null) onDragFinished();
		}
	}
}
