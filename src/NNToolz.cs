/*
 * Greys out a UIImageButton's target and disables its collider, saving the target's original
 * colour by GameObject instance ID in a shared static dictionary so that ReactivateButton can
 * restore it; buttons carrying NNDontDeactivateThis are left alone.
 */
using UnityEngine;
using System.Collections.Generic;

public class NNToolz : MonoBehaviour {

	static public Dictionary <int, Color> colorStore;

	static public void RegisterButtons (UIImageButton button) {
		if (colorStore == null) {
			colorStore = new Dictionary <int, Color> ();
		}
		colorStore.Add (button.target.gameObject.GetInstanceID(), button.target.color);
	}
		
	static public void DeactivateButton (UIImageButton button) {	
		if (button == null || button.GetComponent<NNDontDeactivateThis>() != null){
			return;	
		}
			
		if (colorStore == null) {
			colorStore = new Dictionary <int, Color> ();
		}
		
		// Dictionary.Add throws on a repeated ID, and swallowing that keeps the first stored
		// colour, so a second deactivation never records gray as the original.
		try {
			colorStore.Add (button.target.gameObject.GetInstanceID(), button.target.color);
		} catch {
		}
		
		button.target.color = Color.gray;
		button.collider.enabled = false;
	}
	static public void ReactivateButton (UIImageButton button) {	

		if (button == null || button.GetComponent<NNDontDeactivateThis>() != null) {
			return;	
		}
		

		
		button.collider.enabled = true;
		
		if (colorStore == null) {
			colorStore = new Dictionary <int, Color> ();
		}
		// When no colour was stored for this ID, the current colour is saved instead.
		try {
			button.target.color = colorStore[(button.target.gameObject.GetInstanceID())];
		} catch {
			colorStore.Add (button.target.gameObject.GetInstanceID(), button.target.color);
		}
	}

}
