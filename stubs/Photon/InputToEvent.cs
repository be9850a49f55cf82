// Stand-in for PUN classic's utility script InputToEvent: each frame it ray-casts from Camera.main through the mouse
// position and keeps what it hits (goPointedAt, inputHitPos); a left click (press and release on the same object)
// sends OnClick to that object. The game's receiver is OnClickDestroy.OnClick; PointedAtGameObjectInfo shows
// goPointedAt and ManualPhotonViewAllocator places objects at inputHitPos.
using UnityEngine;

public class InputToEvent : MonoBehaviour
{
	public static GameObject goPointedAt;
	public static Vector3 inputHitPos;

	GameObject pressed;

	void Update()
	{
		Camera cam = Camera.main;
		if (cam == null) return;

		Ray ray = cam.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		if (Physics.Raycast(ray.origin, ray.direction, out hit))
		{
			goPointedAt = hit.collider.gameObject;
			inputHitPos = hit.point;
		}
		else
		{
			goPointedAt = null;
		}

		if (Input.GetMouseButtonDown(0)) pressed = goPointedAt;
		if (Input.GetMouseButtonUp(0))
		{
			if (pressed != null && pressed == goPointedAt)
				pressed.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			pressed = null;
		}
	}
}
