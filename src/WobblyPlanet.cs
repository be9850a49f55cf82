/*
 * Tilts the object toward a mouse or touch drag that began on it and eases back to its starting
 * rotation once released, with the Z angle held fixed.
 */
using UnityEngine;

public class WobblyPlanet : MonoBehaviour {
	
	float baseYRot;
	float baseXRot;
	float baseZRot;
	float lerpY;
	float lerpX;
	public float maxAngle = 5f;
	
	bool clicked;
	Vector2 clickPoint;

	// Use this for initialization
	void Start () {
		baseYRot = transform.localEulerAngles.y;
		baseXRot = transform.localEulerAngles.x;
		baseZRot = transform.localEulerAngles.z;
		lerpY = baseYRot;
		lerpX = baseXRot;
	}
	
	// Update is called once per frame
	void Update () {
		if (clicked && XInput.GetMouseButton(0)){
			Vector2 click = MechanicalGUIManager.instance.lastTouchPoint - clickPoint;
			// A drag across half the screen width maps to a target of −maxAngle, which the
			// rotation eases toward each frame.
			lerpY = Mathf.Lerp(lerpY, -maxAngle * click.x * 2f / Screen.width, Time.deltaTime);
			lerpX = Mathf.Lerp(lerpX, -maxAngle * click.y * 2f / Screen.height, Time.deltaTime);
		} else {
			// Releasing the button ends the drag until XOnMouseDown fires again.
			clicked = false;
			lerpY = Mathf.Lerp(lerpY, baseYRot, Time.deltaTime);
			lerpX = Mathf.Lerp(lerpX, baseXRot, Time.deltaTime);
		}

		transform.localRotation = Quaternion.Euler(lerpX, lerpY, baseZRot);
	}

	public void XOnMouseDown(){
		clicked = true;
		clickPoint = MechanicalGUIManager.instance.lastTouchPoint;
	}
}
