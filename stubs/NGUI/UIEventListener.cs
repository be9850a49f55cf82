// Stand-in for NGUI's UIEventListener (NGUI 2.x): turns the UI's OnClick message on its object into a call of the onClick delegate.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate (GameObject go);

	public VoidDelegate onClick;

	void OnClick ()
	{
		if (onClick != null) onClick(gameObject);
	}

	/// <summary>
	/// The object's listener, added when it has none.
	/// </summary>
	static public UIEventListener Get (GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
