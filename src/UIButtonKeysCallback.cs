using UnityEngine;

/// <summary>
/// Key navigation for a selected NGUI button that calls back instead of selecting another
/// object: the panel that owns the button adds its handlers to selectOnUp/Down/Left/Right and
/// selectOnClick. UICamera sends OnKey for arrow keys and gamepad directions, and OnClick for a
/// click or the submit button, to the selected object.
/// </summary>
public class UIButtonKeysCallback : MonoBehaviour {

	public delegate void KeyCallback();

	public KeyCallback selectOnUp;
	public KeyCallback selectOnDown;
	public KeyCallback selectOnLeft;
	public KeyCallback selectOnRight;
	public KeyCallback selectOnClick;

	void OnKey(KeyCode key) {
		if (!enabled || !gameObject.activeInHierarchy) return;
		switch (key) {
			case KeyCode.UpArrow:		Call(selectOnUp); break;
			case KeyCode.DownArrow:		Call(selectOnDown); break;
			case KeyCode.LeftArrow:		Call(selectOnLeft); break;
			case KeyCode.RightArrow:	Call(selectOnRight); break;
		}
	}

	void OnClick() {
		if (!enabled) return;
		Call(selectOnClick);
	}

	static void Call(KeyCallback callback) {
		if (callback != null) callback();
	}
}
