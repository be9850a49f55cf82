/*
 * Saves a screenshot to a fixed file name whenever this object's collider is clicked.
 */
using UnityEngine;

public class ScreenGrab : MonoBehaviour {

	void OnMouseDown () {
		Application.CaptureScreenshot("McDROID title screenshot.png");
	}

}
