/*
 * Animates a pickup's visual copy flying to a target, either a Transform it follows or a fixed
 * point, over a time that grows with the square root of the distance. On arrival it plays a sound,
 * then beams up at a collection point, is recycled, or parks on the target as a child. BeamUp and
 * CollectImmediately pay out gold or resources on the master. OnRecycling resets all per-flight
 * state.
 */
using UnityEngine;

public class PickupGFX : Item
{
	public bool arc = true;

	public bool isSeed { get { return type == Pickup.PickupType.SEED; } }
	public bool isFruit { get { return !isSeed && !isResource; } }
	public bool isResource { get { return type == Pickup.PickupType.RESOURCE; } }

	public Pickup.PickupType type;
	public bool recycleable = false;

	Transform collecting = null;
	float collectTime;
	Vector3 collectStartPoint;
	Vector3 collectEndPoint;
	Quaternion collectEndRotation;
	
	float collectSpeed = 0.5f;
	
	internal bool destroyOnCollect = true;
	
	internal int giveGold = 0;

	internal bool selling = false;
	internal bool planting = false;
	
	internal PickupCollectionPoint collectionPoint = null;
	
	bool isCollecting = false;
	
	float distance = 1f;
	
	public void Collect(Transform t) {
		isCollecting = true;
		collecting = t;
		collectStartPoint = transform.position;
		collectTime = NetworkManager.time;
		collectEndPoint = t.position;
		
		if (t) {
			// Flight time is collectSpeed times sqrt(distance)/2, so a target 16 units away gives
			// distance 2 and a 1 second flight.
			distance = Mathf.Sqrt((t.position-collectStartPoint).magnitude)/2f;
		}
		else {
			distance = 1;
		}
	}

	public void Collect(Vector3 vec) {
		isCollecting = true;
		collectEndPoint = vec;
		collectStartPoint = transform.position;
		collecting = null;
		collectTime = NetworkManager.time;
		distance = Mathf.Sqrt((vec-collectStartPoint).magnitude)/2f;
	}
	
	public void Collect(PickupCollectionPoint point) {
		collectionPoint = point;
		// A sale always destroys on arrival, overriding the false set by AddFruitGFX.
		destroyOnCollect = true;
		Collect(point.transform);		
	}
	
	public void CollectImmediately() {
		if (NetworkManager.isMaster) {
			if (isResource) {
				ResearchResourceManager.instance.AddResource(1);
			}
			else if (giveGold > 0) {
				// Adds straight to Level.instance.gold, whereas BeamUp goes through AddGold with a
				// position.
				Level.instance.gold += giveGold;
			}
		}

		GameEventManager.instance.OnShuttleCollect(this, Shuttle.instance.fruitCollectionPoint.transform);
		Consume();
	}
	
	public void Consume() {
		RecycleManager.instance.Recycle(gameObject);
	}

	public void OnRecycling() {
		collecting = null;
		isCollecting = false;
		planting = false;
		selling = false;
		destroyOnCollect = true;
		collectTime = 0f;
		giveGold = 0;
		collectionPoint = null;
		gameObject.SetActive(false);
		
	}
	
	public void OnReviveRecycled() {
		gameObject.SetActive(true);
	}	
	
	public void BeamUp(Transform t) {
		if (NetworkManager.isMaster) {
			SendMessage("OnBeamUp", SendMessageOptions.DontRequireReceiver);
			collectionPoint.OnBeamUp(this);

			if (isResource) {
				Level.instance.AddResource(1, t.position);
			}
			else if (giveGold > 0) {
				Level.instance.AddGold(giveGold, t.position);
			}
		}
		Consume();
	}

	void Update() {
		// Nothing moves while there is no Level instance.
		if (Level.instance == null) return;
			
		if (isCollecting) { 

			if (collecting) {
				collectEndPoint = collecting.position;
			}
		
			// Lerp clamps t to 1, so after the flight time the position holds at the end point
			// until the arrival branch runs.
			transform.position = Vector3.Lerp(collectStartPoint, collectEndPoint, (NetworkManager.time - collectTime) / (distance * collectSpeed) );
			
			if (NetworkManager.time - collectTime > collectSpeed * distance) {
				if (selling) {
					RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.shuttleCollectStrawberrySound, transform.position, Quaternion.identity);
				}
				else if (planting) {
					AudioSource.PlayClipAtPoint(SoundManager.instance.plantSeedSound, transform.position);
				}
				else {
					AudioSource.PlayClipAtPoint(SoundManager.instance.pickupFruitSound, transform.position);
				}
				if (collectionPoint) { // if off to sell fruit
					GameEventManager.instance.OnShuttleCollect(this, collecting);
				
					// beam up to Shuttle
					BeamUp(collecting);	
				

				}
				else if (destroyOnCollect) {
					Consume();
				}
				else {
					GameEventManager.instance.OnPlayerCollect(this, collecting);

					transform.position = collectEndPoint;
					if (collecting) {
						transform.parent = collecting;
						transform.localPosition = Vector3.zero;
						transform.localRotation = Quaternion.identity;
					}
					
					collecting = null;
					isCollecting = false;
				}
			}
			else {
				if (arc) {
			
					// The arc is a bump that is zero at both ends: sin over half a period,
					// square-rooted to widen the top and scaled by pickupArcHeight. It is added
					// onto the freshly lerped position each frame, so it doesn't accumulate.
					float thisY = Mathf.Sin((NetworkManager.time - collectTime) * Mathf.PI / (distance * collectSpeed) );
					thisY = Mathf.Sqrt(thisY);
				
					transform.position += ObjectManager.instance.pickupArcHeight * Vector3.up * thisY;
				}
			
			}
			
		}
	}
}
