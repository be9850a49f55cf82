/*
 * Spins the object about its up axis. With a gamepad, the horizontal axis turns it at
 * gamepadRotateSpeed degrees per second. With a mouse, a click that raycasts onto this object's
 * own collider starts a drag.
 */
using UnityEngine;

public class DragToSpin : MonoBehaviour {
	public LayerMask mask;
	public Camera cam;

	bool dragging = false;
	Vector3 initialRot;
	Vector3 initialPos;

	public float gamepadRotateSpeed = 10;
	public float mouseRotateSpeed = 1;

	public void LateUpdate() {
		float angle = 0;
		if (XInput.inputType == XInput.InputType.GAMEPAD) {
			angle = Input.GetAxis("Gamepad Horizontal") * gamepadRotateSpeed;
			transform.Rotate(Vector3.up, angle * Time.deltaTime);
		} else {
			if (XInput.GetMouseButtonDown(0)) {
				RaycastHit hit;
				if (Physics.Raycast(cam.ScreenPointToRay(XInput.mousePosition), out hit, 100.0f, mask.value) && hit.collider == collider) {
					dragging = true;
					initialPos = Input.mousePosition;
					initialRot = transform.eulerAngles;
				}
			}

			if (dragging) {
				if (XInput.GetMouseButton(0)) {
					Vector3 diff = (XInput.mousePosition - initialPos);
					Vector3 eulers = transform.rotation.eulerAngles;
					// Yaw is the yaw at the press minus the horizontal pixels moved, e.g. 30
					// pixels right from 90 gives 60.
					transform.rotation = Quaternion.Euler(eulers.x, initialRot.y - diff.x, eulers.z);
				}
				else {
					dragging = false;
                }
			}
		}
	}

}
