/*
 * An in-scene stand that toggles one named clothing item in one slot. Each frame, Update registers
 * the stand with Interaction unless dialogue or info zoom is active, and only a registered frame
 * makes a click count. A click removes the item if that slot already holds it and otherwise wears
 * it. It then finishes customisation, plays the stand sound and refreshes the display object,
 * which is shown only while the slot lacks this item.
 */
using System;
using UnityEngine;

public class ClothingStandCustomise : MonoBehaviour{

	[Comment("Where to anchor the interaction icon")]
	public Transform interactionTransform;
	public string clothingName;
    public ClothingAttachment.Type type;
    public GameObject customizeObject;
	bool interactable = false;

	void Start(){
		Invoke("UpdateStandLook",0.1f);
	}

	void UpdateStandLook(){
        Clothing currentClothing = CustomiseManager.instance.wornClothing.Find(a => a.clothingType == type);
        customizeObject.SetActive(currentClothing == null || currentClothing.baseName != clothingName);
    }

	public void Update () {
		// Reset every frame, so a click during dialogue or info zoom does nothing.
		interactable = false;
		if (DialogueManager.instance.playing) {
			return;
		}

		if (GameGUIManager.instance.infoZoomActive){
			return;
		}

		interactable = true;
		Interaction.instance.AddInteractable(this,interactionTransform,false,false);
		// Cursor feedback needs a Rigidbody here, because the hovered target is compared as a
		// Rigidbody.
		bool mouseOver = this.gameObject.GetComponent<Rigidbody>() && Interaction.instance.mouseOverTarget == this.gameObject.GetComponent<Rigidbody>();
		if (mouseOver) {
			Debug.Log ("MOUSE OVER TARGET:" + Interaction.instance.mouseOverTarget);
			CustomCursor.instance.Interact (true);
		}
    }

	public void XOnMouseUp(){
		if (interactable) {
			Clothing currentClothing = CustomiseManager.instance.wornClothing.Find (a => a.clothingType == type);
			if (currentClothing != null && currentClothing.baseName == clothingName) {
				CustomiseManager.instance.ClearClothing (type);
			} else {
				CustomiseManager.instance.ChooseClothing (clothingName);
			}
			CustomiseManager.instance.FinishCustomisation ();
            // The sound falls back to the stand's own position when no anchor is set.
            RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.clothingStandSound, interactionTransform != null ? interactionTransform.position : transform.position, Quaternion.identity);
			UpdateStandLook ();
		}
	}
}
