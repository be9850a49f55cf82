/*
 * Asks the linked projectile to explode on ground contact, which counts as any non-trigger
 * collider without a rigidbody entering this trigger.
 */
using UnityEngine;

public class WaveProjectileGroundTrigger : MonoBehaviour {

	public WaveProjectile projectile;
	
	public void OnTriggerEnter( Collider coll ) {
		if( coll.isTrigger ) {
			return;
		}
		
		Rigidbody body = coll.attachedRigidbody;
		if(!body)body = coll.rigidbody;
		if(!body){
			projectile.GroundTrigger();
		}
	}
	
}
