/*
 * Recycles particle effects after destroyIn seconds and drops the optional collision plane onto
 * the ground below. Start and each revive schedule the recycle and place the plane. OnRecycling
 * deactivates the child systems, and an explosion message unparents the effect and recycles it.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour {

	public Transform collisionPlane;

	public float destroyIn = 3.0f;

    void Start () {
        // With zero or less the object is not recycled on a timer, though OnExploding can still
        // recycle it.
        if (destroyIn > 0) {
            Invoke("Recycle", destroyIn);
        }

        // Legacy particle code
        RaycastHit hit;
        // The mask 1 << layer hits only the GROUND layer; with no hit or no plane the plane stays
        // where it is.
        if (collisionPlane && Physics.Raycast(transform.position, -Vector3.up, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("GROUND"))) {
            collisionPlane.position = hit.point;
        }
    }

	void OnExploding() {
		transform.parent = null;
		// Clamped to zero, so a negative destroyIn still leads to a recycle.
		Invoke( "Recycle", Mathf.Max( 0, destroyIn ) );
	}
	
	public void OnRecycling() {
		transform.parent = null;
		// Without the true argument only active systems are found, which are the ones still
		// running.
		foreach( ParticleSystem system in GetComponentsInChildren<ParticleSystem>() ) {
			system.enableEmission = false;
			system.gameObject.SetActive( false );
		}
	}

    void OnReviveRecycled() {
	    // Inactive children are included so the systems deactivated on recycling are turned back
	    // on.
	    foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true)) {
		    system.enableEmission = true;
		    system.gameObject.SetActive(true);
	    }

        // Legacy particle code
        RaycastHit hit;
        if (collisionPlane && Physics.Raycast(transform.position, -Vector3.up, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("GROUND"))) {
            collisionPlane.position = hit.point;
        }

        if (destroyIn > 0) {
            Invoke("Recycle", destroyIn);
        }
    }

    void Recycle() {
        RecycleManager.instance.Recycle(gameObject);
	}
}
