/*
 * Forwards every trigger entry to the assigned wormling's WormlingTriggerHit handler.
 */
using UnityEngine;

public class WormlingTrigger : MonoBehaviour {

	internal AIWormling wormling;
	
	void OnTriggerEnter( Collider col ){
		wormling.WormlingTriggerHit(col);
	}
}
