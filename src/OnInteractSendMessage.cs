using UnityEngine;

/// <summary>
/// A button in the world: when the player interacts with it (Interaction sends XOnMouseUp to the
/// collider clicked or used) it sends message to target. Disabled, it does nothing.
/// </summary>
public class OnInteractSendMessage : MonoBehaviour {

	public GameObject target;
	public string message;

	// SendMessage also reaches disabled components, so enabled is checked here.
	public void XOnMouseUp () {
		if (enabled && target && !string.IsNullOrEmpty(message)) {
			target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}
}
