/*
 * Sells fruit from collectors that come near. Awake builds a child trigger sphere of radius
 * fruitSellReach, and its PickupCollectionPointTrigger feeds AddCollector and RemoveCollector. On
 * the master, Update sells one fruit at most every fruitSellDelay seconds, taken from the first
 * collector in range that holds any. The resulting PickupGFX calls OnBeamUp on arrival, which
 * shows the beam locally and on other clients.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickupCollectionPoint : MonoBehaviour
{
	public Transform antenna;
	public Transform beamOrigin;

	public float fruitSellDelay = 0.5f;

	SphereCollider collectionTrigger;
	
	public float fruitSellReach = 8;
	
	PhotonView photonView;
	void Awake() {
		photonView = GetComponent<PhotonView>();
	
		GameObject gObj = new GameObject();
		gObj.transform.parent = transform;
		gObj.transform.position = transform.position;
		gObj.name = "Collection Trigger";
		
		collectionTrigger = gObj.AddComponent<SphereCollider>();
		collectionTrigger.isTrigger = true;
		// The radius is read only here, so later changes to fruitSellReach don't resize the
		// trigger.
		collectionTrigger.radius = fruitSellReach;
		
		PickupCollectionPointTrigger pt = gObj.AddComponent<PickupCollectionPointTrigger>();
		pt.point = this;
	}
	
	public void OnBeamUp(PickupGFX gfx) {
		if (antenna) {
			// With an antenna the beam runs from the antenna to the shuttle's collection point,
			// and otherwise from beamOrigin alone.
			Shop.instance.CollectionBeam(antenna, Shuttle.instance.fruitCollectionPoint.beamOrigin);
		}
		else {
			Shop.instance.CollectionBeam(beamOrigin);
		}
		
		if (NetworkManager.isMaster && NetworkManager.connected) {
			photonView.RPC("RPCOnBeamUp", PhotonTargets.Others);
		}
	}

	[RPC]
	void RPCOnBeamUp() {
		if (antenna) {
			Shop.instance.CollectionBeam(antenna, Shuttle.instance.fruitCollectionPoint.beamOrigin);
		}
		else {
			Shop.instance.CollectionBeam(beamOrigin);
		}
	}
	
	internal List<PickupGFX> collecting = new List<PickupGFX>();
	float lastFruitSell;

	internal float lastCollectTime;

	internal HashSet<PickupCollector> collectors = new HashSet<PickupCollector>();
	
	void Update() {
		if (!NetworkManager.isMaster) return;
		
		collecting.Remove(null);
		
		if (collecting.Count > 0) {
			lastCollectTime = NetworkManager.time;
		}

		// start selling fruit
		if (NetworkManager.time - lastFruitSell > fruitSellDelay) {
			
			foreach (PickupCollector pc in collectors) {
				if (pc && pc.transform) {
					if ((pc.transform.position - transform.position).magnitude <= fruitSellReach) {
						// Stops after one sale, so each delay period sells a single fruit from a
						// single collector.
						if (CheckSell(pc)) break;
					}
				}
			}
			
			collectors.Remove(null);
		}
	}
	
	void LateUpdate() {
		if (antenna) {
			antenna.LookAt(Shuttle.instance.transform.position);
		}
	}
	
	public bool CheckSell(PickupCollector collector) {
		if (collector && collector.fruitStored > 0) {
			lastFruitSell = NetworkManager.time;

			PickupGFX gfx = collector.SellFruit(this);
			collecting.Add(gfx);
			return true;
		}
		
		return false;
	}
	
	public void AddCollector(PickupCollector collector) {
		collectors.Add(collector);
	}
				
	public void RemoveCollector(PickupCollector collector) {
		collectors.Remove(collector);
	}
	
}
