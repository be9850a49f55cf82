using UnityEngine;

public class DisableRendererOnStart : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Uses the legacy renderer shortcut; an object without a renderer throws here.
		renderer.enabled = false;
	}
	
}
