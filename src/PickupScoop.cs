/*
 * A trigger on a collector's body that picks up what it touches. Score pickups go to ScorePickup.
 * Fruit and resources, plus shuttle components when collectComponents is set, go into the
 * PickupCollector, or jitter when it is full. When networked, only the collector's owner acts.
 */
using UnityEngine;

public class PickupScoop : MonoBehaviour
{
	
	PickupCollector pickups;
	
	int pickupLayer;
	int seedLayer;
	
	public bool collectComponents = false;
	
	void Start() {
		pickups = collider.attachedRigidbody.GetComponent<PickupCollector>();
		
		gameObject.layer = 0;
		
		// get the layers
		pickupLayer = LayerMask.NameToLayer("PICKUP");
		seedLayer = LayerMask.NameToLayer("SEED");
	}

	public void OnTriggerEnter(Collider coll) {
		
		if (!NetworkManager.connected || (pickups && pickups.photonView && pickups.photonView.isMine)) {
			
			GameObject go = null;
			if (coll.attachedRigidbody) {
				go = coll.attachedRigidbody.gameObject;
	
				if (go.layer == pickupLayer || go.layer == seedLayer) {
					
					Pickup pic = go.GetComponent<Pickup>();
					
					if (pic && pic.enabled) {
						
						if (pic && pic.isScore) {
							ScorePickup spic = pic.GetComponent<ScorePickup>();
							spic.Pickup();							
						}
						else if (pic && !pic.consuming && !pic.isSeed && (collectComponents || pic.pickupType != Pickup.PickupType.SHUTTLECOMPONENT)) {

							if (!pickups.isFruitStoreFull) {
								pickups.AddFruit(pic);
								// Recycled locally here, because AddFruit has already built the
								// visual copy.
								pic.Consume();
							}
							else {
								pic.Jitter();
							}
							
						}
					}
				}
			}
			
		}
		
	}
}
