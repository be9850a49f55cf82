using System.Collections;
using System.Collections.Generic;

public class RecycleManager : UnityEngine.MonoBehaviour
{
	public bool disableRecycling = false;
	private readonly IDictionary<string, List<Projectile>> projectiles = new Dictionary<string, List<Projectile>>();
	private readonly IDictionary<int, Projectile> networkProjectiles = new Dictionary<int, Projectile>();
	
	private readonly IDictionary<string, List<UnityEngine.GameObject>> gameObjects = new Dictionary<string, List<UnityEngine.GameObject>>();
	private readonly IDictionary<int, UnityEngine.GameObject> networkObjects = new Dictionary<int, UnityEngine.GameObject>();
	
	private UnityEngine.Transform recycleBin;
	
	private static RecycleManager _instance;
	
	public void Awake()
	{
		UnityEngine.GameObject buffer = new UnityEngine.GameObject();
		buffer.name = "Recycling";
		recycleBin = buffer.transform;
	}

	public static RecycleManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = UnityEngine.Object.FindObjectOfType(typeof(RecycleManager)) as RecycleManager;
			}
			
			return _instance;
		}
	}
	
	/// <summary>
	/// Reuse order: a projectile held for this exact view ID, then any pooled one with the same
	/// prefab name, then a new instance with a freshly allocated view ID when none is given.
	/// </summary>
	public Projectile InstantiateProjectile(Projectile prefab, UnityEngine.Vector3 pos, UnityEngine.Quaternion rot, int viewID)
	{
		if (NetworkManager.connected && viewID > 0 && networkProjectiles.ContainsKey(viewID))
		{
			Projectile p = networkProjectiles[viewID];
			networkProjectiles.Remove(viewID);
			p.transform.position = pos;
			p.transform.rotation = rot;
			p.transform.parent = null;
			
			p.Reset();
			
			return p;
		}
		if (projectiles.ContainsKey(prefab.name) && projectiles[prefab.name].Count > 0)
		{
			Projectile p = projectiles[prefab.name][0];
			projectiles[prefab.name].Remove(p);
			p.transform.position = pos;
			p.transform.rotation = rot;
			p.transform.parent = null;
			
			p.Reset();
			
			return p;
		}
		else
		{
			// new instance
			Projectile p = UnityEngine.Object.Instantiate(prefab, pos, rot) as Projectile;
			// prefabName is the pool key Recycle uses later, since the clone's own name differs
			// from the prefab's.
			p.prefabName = prefab.name;
			
			if (NetworkManager.connected)
			{
				PhotonView pv = p.GetComponent<PhotonView>();
				if (pv)
				{
					if (viewID > 0)
					{
						pv.viewID = viewID;
					}
					else if (NetworkManager.isMaster)
					{
						// Only the master allocates scene view IDs; other clients allocate
						// player-owned IDs.
						pv.viewID = PhotonNetwork.AllocateSceneViewIDs(1)[0];
						pv.runtimeSceneView = true;
					}
					else
					{
						pv.viewID = PhotonNetwork.AllocateViewID();
					}
				}
			}
			
			return p;
		}
	}
	
	public bool IsRecycled(UnityEngine.GameObject ob)
	{
		if (ob && ob.transform && ob.transform.parent == recycleBin)
			return true;
			
		return false;
	}
	
	public void Recycle(Projectile p)
	{
		bool sent = false;
		
		if (NetworkManager.connected && !NetworkManager.isMaster)
		{
			PhotonView view = p.GetComponent<PhotonView>();
			if (view)
			{
				// On non-master clients a projectile with a PhotonView is held by view ID so the
				// matching remote spawn reuses this same object.
				networkProjectiles[view.viewID] = p;
				sent = true;
			}
		}
		
		if (!sent)
		{
			if (!projectiles.ContainsKey(p.prefabName))
			{
				projectiles[p.prefabName] = new List<Projectile>();
			}
			
			projectiles[p.prefabName].Add(p);
		}
		
		p.transform.parent = recycleBin;
	}
	
	public UnityEngine.GameObject InstantiateGameObject(UnityEngine.GameObject prefab)
	{
		return InstantiateGameObject(prefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
	}
	
	public UnityEngine.GameObject InstantiateGameObject(UnityEngine.GameObject prefab, UnityEngine.Vector3 pos, UnityEngine.Quaternion rot)
	{
		return InstantiateGameObject(prefab, pos, rot, 0);
	}
	
	// used by manifestors
	public UnityEngine.GameObject InstantiateGameObject(UnityEngine.GameObject prefab, UnityEngine.Vector3 pos, UnityEngine.Quaternion rot, int viewID)
	{
		string key = prefab.name;
		
		Item item = prefab.GetComponent<Item>();
		if (item)
		{
			key = item.baseName;
		}
		
		// An empty key is only warned about here, and such objects are never taken from the pool
		// below.
		if (key == string.Empty)
			UnityEngine.Debug.LogWarning(prefab.name + " has no baseName set");
		
		if (networkObjects.ContainsKey(viewID) && !networkObjects[viewID])
			networkObjects.Remove(viewID);
		if (NetworkManager.connected && viewID > 0 && networkObjects.ContainsKey(viewID))
		{
			UnityEngine.GameObject ob = ReuseRecycledNetwork(viewID, pos, rot);
			return ob;
		}
		
		if (gameObjects.ContainsKey(key))
			gameObjects[key].RemoveAll(o => !o);
		// Pooled reuse only applies to unnumbered spawns; a given viewID must go to its own held
		// object or a new one.
		if (viewID == 0 && !disableRecycling && key != string.Empty && gameObjects.ContainsKey(key) && gameObjects[key].Count > 0)
		{
			UnityEngine.GameObject ob = ReuseRecycled(key, pos, rot);
			return ob;
		}
		else
		{
			// new instance
			UnityEngine.GameObject buffer2;
			bool masterOwned = false;
			if (NetworkManager.connected)
			{
				// check if a view exists with this photonview id and in this case return it!
				if (viewID > 0)
				{
					PhotonView existing = PhotonView.Find(viewID);
					if (existing)
					{
						// A view already holding an object of this prefab's name (or, for Items,
						// the same baseName) is returned as is, so a repeated spawn does not create a duplicate.
						if (existing.gameObject.name == prefab.name || (item && existing.GetComponent<Item>() && existing.GetComponent<Item>().baseName == item.baseName))
							return existing.gameObject;
						else if (existing.gameObject.activeInHierarchy)
							UnityEngine.Debug.LogError("Tried to create a " + prefab + " for view ID : " + viewID + " but view is already in use as: " + existing.gameObject);
					}
				}
				
				PhotonView newView = null;
				buffer2 = prefab;
				// The view ID is written on the prefab's PhotonView before Instantiate, so the
				// clone is created with it.
				newView = buffer2.GetComponent<PhotonView>();
				
				if (newView)
				{
					if (viewID > 0)
					{
						// remote control view
						newView.viewID = viewID;
					}
					else if (NetworkManager.isMaster)
					{
						// master own scene objects
						newView.viewID = PhotonNetwork.AllocateSceneViewIDs(1)[0];
						masterOwned = true;
					}
					else
					{
						newView.viewID = PhotonNetwork.AllocateViewID();
					}
				}
			}
			else
			{
				buffer2 = prefab;
			}
			
			UnityEngine.GameObject ob = UnityEngine.Object.Instantiate(buffer2, pos, rot) as UnityEngine.GameObject;
			//assume if no Item script, don't bother recycling
			if (!item)
			{
				// Only non-Item objects are renamed to the prefab name, because Recycle keys them
				// by name while Items are keyed by baseName.
				ob.name = prefab.name;
			}
			if (NetworkManager.connected)
			{
				PhotonView newView = ob.GetComponent<PhotonView>();
				if (newView)
				{
					//scene objects can only be owned by the master - any objects created by remote players have these set to false
					newView.runtimeSceneView = masterOwned;
				}
			}
			return ob;
		}
	}
	
	// revives ones that were put into the active cue
	private UnityEngine.GameObject ReuseRecycled(string key, UnityEngine.Vector3 pos, UnityEngine.Quaternion rot)
	{
		// Destroyed entries are purged by the caller before this runs, so the head of the list
		// is a live object.
		UnityEngine.GameObject ob = gameObjects[key][0];
		gameObjects[key].Remove(ob);
		
		if (ob)
		{
			ob.transform.parent = null;
			ob.transform.position = pos;
			ob.transform.rotation = rot;
			ob.SetActive(true);
			ob.BroadcastMessage("OnReviveRecycled", UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
		
		return ob;
	}
	
	// revives ones that were put into the active cue
	private UnityEngine.GameObject ReuseRecycledNetwork(int id, UnityEngine.Vector3 pos, UnityEngine.Quaternion rot)
	{
		UnityEngine.GameObject ob = networkObjects[id];
		networkObjects.Remove(id);
		ob.transform.parent = null;
		ob.transform.position = pos;
		ob.transform.rotation = rot;
		ob.SetActive(true);
		ob.BroadcastMessage("OnReviveRecycled", UnityEngine.SendMessageOptions.DontRequireReceiver);
		
		return ob;
	}

	public void Recycle(UnityEngine.GameObject ob)
	{
		Recycle(ob, false);
	}
	
	/// <summary>
	/// Recycle the specified ob.
	/// </summary>
	/// <param name="ob">gameObject to be retired gently</param>
	/// <param name="fromNetwork">if true, don't send a network command - this is so that deletes only go one way</param>
	public void Recycle(UnityEngine.GameObject ob, bool fromNetwork)
	{
		if (disableRecycling)
		{
			Destroy(ob);
			return;
		}
		
		bool sent = false;
		
		PhotonView view = ob.GetComponent<PhotonView>();
		// Objects owned by another client are held by view ID for that owner's next spawn rather
		// than put in the shared pool.
		if (NetworkManager.connected && view && !view.isMine )
		{
			networkObjects[view.viewID] = ob;
			sent = true;
		}
		
		if (!sent)
		{
			string key = ob.name;
			Item item = ob.GetComponent<Item>();
			if (item)
			{
				key = item.baseName;
			}
			
			if (key == string.Empty)
			{
				UnityEngine.Debug.LogWarning("cannot recycle " + ob + " - no baseName set, deactivating");
			}
			else
			{
				if (!gameObjects.ContainsKey(key))
				{
					gameObjects[key] = new List<UnityEngine.GameObject>();
				}
				
				// Velocities are cleared so a revived object does not keep its old motion;
				// kinematic bodies are left alone.
				if (ob.rigidbody && !ob.rigidbody.isKinematic)
				{
					ob.rigidbody.velocity = UnityEngine.Vector3.zero;
					ob.rigidbody.angularVelocity = UnityEngine.Vector3.zero;
				}
				
				if (NetworkManager.connected)
				{
					// don't let recently destroyed objects get reused straight away (so that references for those deleted no longer match
					// e.g. we delete an old dead tower at the same time as where our bullet on another client hit that tower. This will allow time
					// for the bullet to die too, rather than hitting a relocated tower.
					StartCoroutine(DelayAddToQueue(key, ob));
				}
				else
				{
					gameObjects[key].Add(ob);
				}
			}
		}
		ob.BroadcastMessage("OnRecycling", UnityEngine.SendMessageOptions.DontRequireReceiver);
		ob.transform.parent = recycleBin;
		// The deactivation is wrapped so an exception from a disabled callback still lets the
		// network delete below run.
		try
		{
			ob.SetActive(false);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
		// Only the owner sends the network delete, and a recycle that came from the network never
		// echoes one back.
		if (view && view.isMine && !fromNetwork)
		{
			// this must have been recycled locally, so need to see if we need to delete it on the network
			NetworkManager.instance.RecycleNetwork(ob);
		}
	}
	
	private IEnumerator DelayAddToQueue(string key, UnityEngine.GameObject ob)
	{
		// A one-second delay before the object can be reused from the pool.
		yield return new UnityEngine.WaitForSeconds(1);
		gameObjects[key].Add(ob);
	}
}
