/*
 * Makes an object the entry point to spider customisation. Each frame it offers itself as
 * interactable unless dialogue or info zoom is active. A click fills the customise screen's panels
 * the first time, then rewires the screen's callbacks and shows it.
 */
using UnityEngine;

public class LSCustomize : MonoBehaviour {

	[Comment("Where to anchor the interaction icon")]
	public Transform interactionTransform;

	bool interactable;

	public void Update () {
		// Reset first, so a click while dialogue or zoom is active is ignored by XOnMouseUp.
		interactable = false;
		if (DialogueManager.instance.playing) {
			return;
		}
		if (GameGUIManager.instance.infoZoomActive) {
			return;
		}
		interactable = true;
		Interaction.instance.AddInteractable (this, interactionTransform, false, false);		
		bool mouseOver = Interaction.instance.mouseOverTarget == rigidbody;
		if (mouseOver) {
			CustomCursor.instance.Interact (true);
		}
	}
	
	public void XOnMouseUp () {
		if (interactable) {
			CustomiseManager customise = CustomiseManager.instance;
			NNCustomize screen = NNCustomize.instance;
			// Panels are filled only on the first open, so clothing lock state is computed then
			// and reused on later opens.
			if (!screen.panelsInitialized) {
				foreach (CustomiseManager.SpiderColour colour in customise.spiderColours) screen.colorPanel.AddColor (colour.name, colour.color);
				foreach (CustomiseManager.SpiderDecal decal in customise.spiderDecals) screen.decalPanel.AddDecal (decal.name, decal.uiTex);
				foreach (NNClothingPanel panel in screen.clothingPanels) {
					foreach (Clothing c in customise.allClothing.FindAll (a => a.clothingType == panel.clothingType)) {
						panel.AddClothing (c);
						panel.SetClothingLocked (c, WebSocial.instance.GetInventoryCount (c.baseName) < 1);
					}
				}
				screen.PanelsInitialized ();
			}
			// Clearing before subscribing keeps handlers from stacking up across repeated opens.
			screen.ClearCallbacks ();
			screen.chooseColorAction += customise.ChooseSpiderColour;
			screen.chooseDecalAction += decalName => customise.ChooseSpiderDecal (customise.GetSpiderDecal (decalName));
			screen.okAction += customise.FinishCustomisation;
			// Multicast delegates run in subscription order, so Hide runs after
			// FinishCustomisation.
			screen.okAction += screen.Hide;
			screen.Show ();
		}
	}
}
