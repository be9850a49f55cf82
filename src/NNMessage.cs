/*
 * Shows a text banner: ShowMessage activates the root, sends it Play(true) and schedules Hide
 * after 10 seconds, which sends Play(false) and deactivates the root one second later.
 */
using UnityEngine;

public class NNMessage : MonoBehaviour {

	public static NNMessage instance;

	public GameObject root;
	
	public UILabel label;

	void Awake() {
		instance = this;
		HideNow();
	}

	// shows a message for a while
	public void ShowMessage(string text) {
		root.SetActive(true);
		root.SendMessage("Play", true);
		label.text = text;
		Invoke("Hide", 10);
	}

	private void Hide() {
		root.SendMessage("Play", false);
		Invoke("HideNow", 1);
	}

	private void HideNow() {
		root.SetActive(false);
	}

}
