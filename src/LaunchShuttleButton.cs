/*
 * A launch button that the master client can interact with outside dialogue, info zoom and the
 * shuttle, and that sends a named message to a target object when clicked.
 */
using UnityEngine;

public class LaunchShuttleButton : MonoBehaviour {

	public GameObject target;
	public string method;

	// Update is called once per frame
	public void Update () {
		if (!DialogueManager.instance.playing && !GameGUIManager.instance.infoZoomActive && !Player.me.onShuttle && NetworkManager.isMaster) {
			Interaction.instance.AddInteractable (this);		
			bool mouseOver = Interaction.instance.mouseOverTarget == rigidbody;
			if (mouseOver) {
				CustomCursor.instance.Interact (true);
			}
		}
	}
	
	public void XOnMouseUp () {
		if (!DialogueManager.instance.playing && !GameGUIManager.instance.infoZoomActive && !Player.me.onShuttle) {
			// Launch goes ahead only with fewer than two incomplete missions; otherwise a fail
			// sound plays.
			if (MissionManager.instance.GetIncompleteMissions().Count < 2) {
				target.SendMessage (method);
			} else {
				GameGUIManager.instance.PlayGUISound (GameGUIManager.instance.failClickSound, 1f);
			}
		}
	}
}
