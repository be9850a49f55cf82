/*
 * Shows a tutorial bubble until it is clicked. A click hides the bubble or its target and sets a
 * global event keyed by the object name, which makes Awake hide it afterwards.
 */
using UnityEngine;

public class NNTutorialBubble : MonoBehaviour {
	public GameObject target;
	// Use this for initialization
	void Awake () {
		if (WebSocial.instance != null && WebSocial.instance.GetGlobalEvent("tutorialbubble-" + name)) {
			if (target) {
				target.SetActive(false);
			} else {
				gameObject.SetActive(false);
			}
		}
	}
	
	void OnClick () {
		if (target) {
			target.SetActive(false);
		} else {
			gameObject.SetActive(false);
		}
		WebSocial.instance.SetGlobalEvent("tutorialbubble-" + name);
	}
	
}
