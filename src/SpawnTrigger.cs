/*
 * Spawns a set of prefabs here when the object is exploded or opened, mirrored on every client.
 * Only the master spawns in TriggerSpawn, then sends each object's view id and launch vector to
 * the others, whose RPCTriggerSpawn recreates the objects with those ids. Cocoons get a physics
 * push, cocoons and AIs are told whether they count toward the waves, and each spawned Item is
 * reported to GameEventManager.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpawnTrigger : MonoBehaviour {

	private PhotonView photonView;
	
	/// <summary>
	/// In the editor, a missing PhotonView is added with nothing observed and synchronisation off,
	/// giving the trigger a view for its RPCs without streaming state; at runtime the existing one
	/// is only looked up.
	/// </summary>
	void Awake(){
		if(!Application.isPlaying) {
			photonView = GetComponent<PhotonView>();
			if(!photonView){
				photonView = gameObject.AddComponent<PhotonView>();
				photonView.observed = null;
				photonView.synchronization = ViewSynchronization.Off;
			}
		}else{
			photonView = GetComponent<PhotonView>();
		}
	}
	
	public bool spawnOnExploded;
	public bool spawnOnOpened;

	public void OnExploded(){
		if(spawnOnExploded)
			TriggerSpawn();
	}

	public void OnOpened(){
		if(spawnOnOpened)
			TriggerSpawn();
	}

	public GameObject[] spawnMe;

	[Comment("Are the spawned monsters considered part of the waves that need to be killed to finish?")]
	public bool waveSpawn = true;
	public void TriggerSpawn(){
		if(NetworkManager.isMaster){
			// Entries stay 0 for objects without a PhotonView or when offline.
			int[] viewIDs = new int[spawnMe.Length];
			Vector3[] forces = new Vector3[spawnMe.Length];

			for(int i =0 ; i < spawnMe.Length; i ++){
				// Offset x and z lie in -0.5..0.5 and y is 1; the object spawns at this offset,
				// then y is multiplied by 5 so the same vector serves as launch velocity, e.g.
				// (0.2,1,-0.3) becomes (0.2,5,-0.3).
				forces[i] = new Vector3(0.5f - Random.value,1, 0.5f - Random.value);
				GameObject go = RecycleManager.instance.InstantiateGameObject(spawnMe[i], transform.position + forces[i], transform.rotation);
				Cocoon cocoon = go.GetComponent<Cocoon>();
				forces[i].y *=5;
				if(cocoon){
					cocoon.waveSpawn = waveSpawn;
					cocoon.rigidbody.isKinematic = false;
					cocoon.rigidbody.AddForce(forces[i], ForceMode.VelocityChange);	
				}
				AI ai = go.GetComponent<AI>();
				if(ai){
					ai.waveSpawn = waveSpawn;
				}
				
				if(NetworkManager.connected){
					PhotonView v = go.GetComponent<PhotonView>();
					if(v){
						viewIDs[i] = v.viewID;
					}
				}

				Item item = go.GetComponent<Item>();
				if(item){
					GameEventManager.instance.OnSpawn(item);
				}
			}

			if(NetworkManager.connected){
				photonView.RPC("RPCTriggerSpawn", PhotonTargets.Others, viewIDs, forces);
			}
		}
	}

	[RPC]
	void RPCTriggerSpawn(int[] viewIDs, Vector3[] forces){
		// Bounded by both arrays so differing lengths between sender and receiver don't index past
		// either.
		for(int i =0 ; i < viewIDs.Length && i < spawnMe.Length; i ++){

			Vector3 force  = forces[i];
			// Dividing y by 5 restores the master's spawn offset, while forces[i] keeps the scaled
			// vector as the push.
			force.y /=5f;
			GameObject go = RecycleManager.instance.InstantiateGameObject(spawnMe[i], transform.position + force, transform.rotation, viewIDs[i]);
			Cocoon cocoon = go.GetComponent<Cocoon>();
			if(cocoon){
				cocoon.waveSpawn = waveSpawn;
				cocoon.rigidbody.isKinematic = false;
				cocoon.rigidbody.AddForce(forces[i], ForceMode.VelocityChange);	
			}
			AI ai = go.GetComponent<AI>();
			if(ai){
				ai.waveSpawn = waveSpawn;
			}
		
			Item item = go.GetComponent<Item>();
			if(item){
				GameEventManager.instance.OnSpawn(item);
			}

		}
	}
}
