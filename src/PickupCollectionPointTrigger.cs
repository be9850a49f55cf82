/*
 * Forwards trigger enters and exits to the owning PickupCollectionPoint for bodies carrying a
 * PickupCollector. It looks on the rigidbody's object, so child colliders of that body count too.
 */
using UnityEngine;

public class PickupCollectionPointTrigger : MonoBehaviour
{
	public PickupCollectionPoint point;
	public void OnTriggerEnter(Collider col) {
		Rigidbody rb = col.attachedRigidbody;
		if (!rb) {
			rb = col.rigidbody;
		}
	
		if (rb) {
			PickupCollector pc = rb.GetComponent<PickupCollector>();
			if (pc != null) {
				point.AddCollector(pc);
			}
		}
	}
	
	public void OnTriggerExit(Collider col) {
		Rigidbody rb = col.attachedRigidbody;
		if (!rb) {
			rb = col.rigidbody;
		}
	
		if (rb) {
			PickupCollector pc = rb.GetComponent<PickupCollector>();
			if (pc != null) {
				point.RemoveCollector(pc);
			}
		}
	}
}
