/*
 * Routes pointer input to 3D buttons by casting a ray each LateUpdate from the camera through the
 * mouse or first-touch position. The ray reaches up to 10 units and tests only the given layers.
 * It tracks the hovered Rigidbody and sends it XOnMouseEnter, XOnMouseExit, XOnMouseDown and
 * XOnMouseUp messages. Targets must have a Rigidbody to receive messages. A lazily found static
 * instance gives access to the manager.
 */
using UnityEngine;

public class MechanicalGUIManager : MonoBehaviour {

	public static MechanicalGUIManager _instance;
	public Camera useCamera;
	public LayerMask mechanicalGUIMask;
	internal Rigidbody targetRigidbody;
	internal Vector2 lastTouchPoint;
	
	public static MechanicalGUIManager instance
	{
		get { 
			if (!_instance)
				_instance = FindObjectOfType(typeof(MechanicalGUIManager)) as MechanicalGUIManager;
			return _instance;
		}
	}
	
	void Start() {
		if(!useCamera) {
			useCamera = Camera.main;
		}
	}
	
	void LateUpdate() {
		if(!useCamera) {
			useCamera = Camera.main;
		}
		if(!useCamera) return;
		
		// With no touches, the point from the last touch is kept, so the ray still passes where
		// the finger was.
		if(XInput.inputType==XInput.InputType.MOUSE) 
			lastTouchPoint = Input.mousePosition;
		else if( Input.touchCount > 0 )
			lastTouchPoint = Input.touches[0].position;

		Ray r = useCamera.ScreenPointToRay(new Vector3(lastTouchPoint.x,lastTouchPoint.y,0));
        
		Debug.DrawRay(r.origin,r.direction*5);
		RaycastHit hit;
		Rigidbody lastTarget = targetRigidbody;
		if(Physics.Raycast(r, out hit, 10, mechanicalGUIMask.value)) {
			targetRigidbody = hit.collider.attachedRigidbody;
			// A collider with no attached Rigidbody sends no messages.
			if(!targetRigidbody) {
				targetRigidbody=hit.collider.rigidbody;
			}
			
			// Enter and exit are sent only when the hit object changes, so hovering over one
			// button sends XOnMouseEnter once.
			if(targetRigidbody!=lastTarget) {
				if(lastTarget) {
					lastTarget.SendMessage("XOnMouseExit",SendMessageOptions.DontRequireReceiver);
				}
				if(targetRigidbody) {
					targetRigidbody.SendMessage("XOnMouseEnter",SendMessageOptions.DontRequireReceiver);
				}
			}
			
			if(targetRigidbody) {
				if(XInput.GetMouseButtonDown(0)) {
					targetRigidbody.SendMessage("XOnMouseDown",SendMessageOptions.DontRequireReceiver);
				}
				if(XInput.GetMouseButtonUp(0)) {
					targetRigidbody.SendMessage("XOnMouseUp",SendMessageOptions.DontRequireReceiver);
				}
			}
		} else {
			if(lastTarget) {
				lastTarget.SendMessage("XOnMouseExit",SendMessageOptions.DontRequireReceiver);
			}
			targetRigidbody = null;
		}
	}
}
