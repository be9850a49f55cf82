/*
 * Holds collected fruit in fixed sockets. Each slot in stored holds a PickupGFX parked on the
 * matching socket, and fruitStored is recounted from those slots after every change. AddFruit
 * fills the lowest empty slot and SellFruit empties the highest filled one, and each is mirrored
 * to other clients by RPC with the slot index. The full flag makes the bag-full animation and
 * sound play once on filling, and the reset play on the first removal.
 */
using UnityEngine;

public class PickupCollector : MonoBehaviour
{
	public int fruitStored = 0;
	public Transform[] fruitSockets;
	
	PickupGFX[] stored;
	
	SoundController sound;
	AnimationQueue animationQueue;
	
	internal PhotonView photonView;
	
	void Awake() {
		sound = GetComponent<SoundController>();
		animationQueue = GetComponent<AnimationQueue>();
		photonView = GetComponent<PhotonView>();
		
		// One slot per socket, so the socket count sets the capacity.
		stored = new PickupGFX[fruitSockets.Length];
	}
	
	void Start() {
		
	}
	
	public void SellFruitImmediately() {
		for (int i = 0; i < stored.Length; i++) {
			if (stored[i]) {
				stored[i].CollectImmediately();
				stored[i] = null;
			}
		}
		
		// The full state is cleared here because the loop above empties slots without going
		// through RemoveFruitGFX.
		if (full) {
			full = false;
			if (animationQueue) {
				animationQueue.Stop("bag full");
				animationQueue.Play("bag reset");
			}
			if (sound) {
				sound.Play("bag reset");
			}
		}
		CountStored();
	}
	
	public PickupGFX SellFruit(PickupCollectionPoint point) {
		if (fruitStored > 0) {
			int i = GetStoredSlot();
			if (i >= 0) {
				PickupGFX gfx = RemoveFruitGFX(i);
				gfx.selling = true;
				gfx.Collect(point);
				
				if (point && NetworkManager.connected) {
					// Sends the slot index and the point's position, and receivers fly their copy
					// there and destroy it on arrival.
					photonView.RPC("RPCSellFruit", PhotonTargets.Others, i, point.transform.position);
				}

				return gfx;

			}
			return null;
		}
		return null;
	}

	
	[RPC]
	public void RPCSellFruit(int slot, Vector3 pos) {
		// A negative slot or a zero count ignores the message, and an empty slot logs and returns
		// null, hence the gfx check.
		if (fruitStored > 0 && slot >= 0) {
			PickupGFX gfx = RemoveFruitGFX(slot);
			if (gfx) {
				gfx.destroyOnCollect = true;
				gfx.selling = true;
				gfx.Collect(pos);
			}
		}
	}
	
	bool full = false;

	public bool isFruitStoreFull { get {
		return fruitStored >= fruitSockets.Length;
	} }


	public bool AddFruit(Pickup s) {
		if (isFruitStoreFull) return false;


		int slot = GetEmptySlot();
		if (slot >= 0) {
			
			// The RPC goes out before the local add and carries the pickup's view ID so clients
			// can find the same object.
			if (NetworkManager.connected && photonView) {
				PhotonView gfxView = s.photonView;
				photonView.RPC("RPCAddFruit", PhotonTargets.Others, gfxView ? gfxView.viewID : 0, slot);
			}
			AddFruitGFX(slot, s);
			return true;
		}
		return false;
	}
	
	[RPC]
	void RPCAddFruit(int viewID, int slot, PhotonMessageInfo info) {		
		PhotonView view = PhotonView.Find(viewID);
		if (view) {
			Pickup p = view.GetComponent<Pickup>();
			if (!p) {
				Debug.LogError("Received RPCAddFruit with viewID: " + viewID + " but no Pickup on that object.");
				return;
			}
			// On the master, an inactive pickup makes the add fail, and the other clients are told
			// to drop that slot.
			if (!view.gameObject.activeInHierarchy && NetworkManager.isMaster) {
				photonView.RPC("RPCAddFruitFail", PhotonTargets.Others, slot);
				return;
			}
			
			// The count is raised first, and CountStored inside AddFruitGFX then sets the real
			// count.
			fruitStored++;
			
			AddFruitGFX(slot, p);
			p.Consume();
		}
	}
	
	[RPC]
	void RPCAddFruitFail(int pos) {
		// Undoes an add that the master refused.
		PickupGFX gfx = RemoveFruitGFX(pos);
		if (gfx) {
			gfx.Consume();
		}
	}

	
	void AddFruitGFX(int i, Pickup s) {
		PickupGFX gfx = s.CreateGFX();
		// Stored fruit stays alive on arrival so it can sit on its socket until sold.
		gfx.destroyOnCollect = false;
		gfx.Collect(fruitSockets[i]);
		
		stored[i] = gfx;
		
		
		if (sound) {
			sound.Play("grabfruit");
		}
		
		CountStored();
		
		if (isFruitStoreFull && !full) {
			full = true;
			if (animationQueue) {
				animationQueue.Stop("bag reset");
				animationQueue.Play("bag full");
			}
			if (sound) {
				sound.Play("bag full");
			}
		}
	}
	
	int GetEmptySlot() {
		for (int i = 0; i < stored.Length; i++) {
			if (!stored[i]) {
				return i;
			}
		}
		return -1;
	}
	
	int GetStoredSlot() {
		// Searches from the last slot down: with slots 0 and 2 filled, slot 2 sells first.
		for (int i = stored.Length-1; i >= 0; i--) {
			if (stored[i]) {
				return i;
			}
		}
		return -1;
	}
	
	PickupGFX RemoveFruitGFX(int i) {
		PickupGFX s = stored[i];
		if (s) {
			// Unparents the fruit from its socket so it can fly off freely.
			s.transform.parent = null;
		}
		else {
			Debug.Log ("asked to removefruitgfx: " + i + " but not presesnt");
		}
		if (full) {
			full = false;
			if (animationQueue) {
				animationQueue.Stop("bag full");
				animationQueue.Play("bag reset");
			}
			if (sound) {
				sound.Play("bag reset");
			}
		}
		stored[i] = null;
		CountStored();
		return s;
	}
	
	void OnDrawGizmos() {
		if (enabled && fruitSockets != null) {
			foreach (Transform t in fruitSockets) {
				if (t) {
					Gizmos.DrawRay(t.position, t.up);
				}
			}
			
		}
	}
	
	void OnDestroy() {
		if (stored != null) {
			for (int i = 0; i < stored.Length; i++) {
				if (stored[i]) {
					Destroy( stored[i].gameObject );
				}
			}
		}
	}
	
	void CountStored() {
		fruitStored = 0;
		for (int i = 0; i < stored.Length; i++) {
			if (stored[i]) {
				fruitStored++;
			}
		}
	}
}
