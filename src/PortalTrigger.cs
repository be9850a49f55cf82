/*
 * Passes each trigger entry by a collider that has a rigidbody to the Portal on this collider's
 * own rigidbody.
 */
using UnityEngine;

public class PortalTrigger : MonoBehaviour {

  private Portal portal;

  void Start() {
    portal = collider.attachedRigidbody.GetComponent<Portal>();
  }

  public void OnTriggerEnter(Collider coll) {
    if (coll.attachedRigidbody) {
      portal.TriggerHit(coll.attachedRigidbody.transform);
    }

  }
}
