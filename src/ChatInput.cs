using UnityEngine;

/// <summary>
/// Sits beside the chat's UIInput. NNChat focuses it when the chat opens, clears it, and tells it
/// OnSubmit once a line has been sent: the field is emptied for the next line and keeps the focus
/// unless the chat closes after sending (chat-only mode).
/// </summary>
public class ChatInput : MonoBehaviour {

	UIInput input;

	void Awake() {
		input = GetComponent<UIInput>();
	}

	public void OnFocus() {
		if (!input) input = GetComponent<UIInput>();
		if (input) input.selected = true;
	}

	public void Clear() {
		if (!input) input = GetComponent<UIInput>();
		if (input) input.text = string.Empty;
	}

	void OnSubmit() {
		Clear();
		if (NNChat.instance && !NNChat.instance.chatOnly) {
			OnFocus();
		}
	}
}
