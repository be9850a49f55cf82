using UnityEngine;

public class LSCustomize : MonoBehaviour {

	[Comment("Where to anchor the interaction icon")]
	public Transform interactionTransform;

	bool interactable;

	public void Update () {
		// Reset each frame so a click arriving while a dialogue or info zoom is active is ignored.
		interactable = false;
		if (DialogueManager.instance.playing) {
			return;
		}
		if (GameGUIManager.instance.infoZoomActive) {
			return;
		}
		interactable = true;
		// Registration must repeat every frame to keep the icon anchored at interactionTransform.
		Interaction.instance.AddInteractable (this, interactionTransform, false, false);		
		bool mouseOver = Interaction.instance.mouseOverTarget == rigidbody;
		if (mouseOver) {
			CustomCursor.instance.Interact (true);
		}
	}
	
	public void XOnMouseUp () {
		if (interactable) {
			NNCustomize.instance.Show ();
		}
	}
}
