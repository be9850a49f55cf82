using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Spawner : MonoBehaviour 
{
	public int spawnLimit = 4;				// the maximum number of spawnables alive at any moment
	public float spawnDelay = 3.0f;       // the duration between spawns
	public GameObject[] spawns = new GameObject[0];	// An array of gameobjects that will be spawned.
	public bool exactSpawns = false;
	/// <summary>
	/// Minions still alive from this spawner. Destroyed entries become null and are purged before
	/// each count check.
	/// </summary>
	private List<GameObject> spawned = new List<GameObject>();	// the current number of spawned creatures.
	/// <summary>
	/// AI components of tethered spawns. Damage to the spawner is relayed to these, and Target
	/// commands them.
	/// </summary>
	private List<AI> minions = new List<AI>();
	private Stats stats;					// the stats component.
	private AnimationQueue anim;			// the animation queue
	private float lastSpawnTime;			// the last time spawning a creature.
	public float spawnRadius = 2.0f;		// the maximum distance from the spawn point the spawned object can be
	public float tetherRange = 20.0f;		// the maximum tether distance for minions.
	public float tetherPointDistance = 10.0f; // the tether point distance from the spawner.
	public Transform spawnPoint;			// the gameobject to specify as the spawn point.
	public Transform tetherPoint;			// the gameobject to specify as the tether point.
	public bool spawnsDieWhenThisDoes = true;	// set to false for spawns to stick around after a spawner dies
	public float minRadius = 0;				// the min distance from the spawnpoint any spawns will be placed.
	public float animationDelay = 0f;		// the delay between starting the animation and creating the spawn.
	private SoundController sound;			// the sound controller
	private Plant plant;					// the Plant script
	private bool enemyCounted;				// true if this monster is counted in the level stats
	private AI ai;							// the ai script
	/// <summary>
	/// Per base name, how many copies of that spawn may be alive at once in exact mode. Built from
	/// duplicate entries in spawns, e.g. two wolves and one bear gives wolf=2, bear=1.
	/// </summary>
	private IDictionary<string, int> exactSpawnLimits;				// the specific spawn limits in exact spawn mode

	internal bool isEnemy = true;			// is this an enemy spawner?
	public bool waveSpawn = true;			// does wave mode look at this spawner?
	public bool isSpawning = true;			// is it allowed to spawn at all?

	/// <summary>
	/// Starts true so the first Update with spawnsFull false runs the not-full branch and sets both
	/// show lists to their correct state.
	/// </summary>
	private bool setSpawnFull = true;
	public bool spawnInOrder = false;
	
	// Spawn Bubble stuff for use in missions
	private bool spawnAnimation;			// true if playing a spawn animation
	public SpawnBubble spawnBubblePrefab;	// prefab for spawn bubble, if any
	/// <summary>
	/// In exact mode this index is also advanced by the search for a type still under its limit.
	/// </summary>
	private int spawnIndex = 0;				// next spawn if we are using spawnInOrder
	private float spawnAnimationTime = 0f;	// until when we play the animation
	
	public GameObject[] showIfSpawnNotFull;			// all the things to show while the spawner has room to spawn
	public GameObject[] showIfSpawnFull;			// all the things to show if the spawner is full (overrides above)
	private bool spawnsFull = false;				// true if all spawns are in existence (for speed)
	
	public static List<Spawner> allSpawners = new List<Spawner>();
	/// <summary>
	/// Called when a spawn is handed over from another spawner, so it is tethered here and counted
	/// against this spawner's limit.
	/// </summary>
	public void SpawnHatched(GameObject newSpawn)
	{
		ApplyTether(newSpawn);
		spawned.Add(newSpawn);
	}

	public virtual void Startup()
	{

	}
	
	// Use this for initialization
	void Start () 
	{
		// Runs before the isPlaying check, so subclasses get Startup in the editor too.
		Startup ();

		// some things can be treated as spawners but in editor we don't want to spawn anything
		if (!Application.isPlaying) return;

		anim = GetComponent<AnimationQueue> ();
		sound = GetComponent<SoundController>();
		stats = GetComponent<Stats>();
		plant = GetComponent<Plant>();

		lastSpawnTime = NetworkManager.time;

		// if no anim delay specified, use the length of the spawning animation
		if(anim)
		{
			float animLength = anim.GetLength("giving birth");
			if(animationDelay == 0 && animLength > 0)
			{
				// Spawning waits for the birth animation to finish unless a delay was set
				// explicitly.
				animationDelay = animLength;
			}
		}

		// set up tether points
		if(tetherPoint)
		{
			// The tether point's scale is set to the tether range, presumably so an attached
			// visual matches the radius. Its renderer is hidden.
			tetherPoint.localScale = tetherRange * Vector3.one;
			tetherPoint.renderer.enabled = false;
		}

		allSpawners.Add(this);

		isEnemy = true;
		ai = GetComponent<AI>();
		// check some things which might be signs that this is a "player" spawner
		if(stats && !stats.isEnemy) isEnemy = false;
		if(ai && !ai.isEnemy) isEnemy = false;

		// hook in
		if(stats) stats.onDamagedCallback += OnDamaged;

		// if spawner, add it to level stats, if it wasn't created by missions, then it probably isn't meant to be counted
		if(!ai && stats && isEnemy && Level.instance)
		{
			enemyCounted = true;
			Level.instance.LogSpawn(this);
		}

		// Exact mode always spawns in list order, and the limit equals the number of entries, so
		// each listed object can exist at most once.
		if(exactSpawns)
		{
			spawnInOrder = true;
			exactSpawnLimits = new Dictionary<string, int>();
			foreach (GameObject sp in spawns)
			{
				string baseName = GetBaseName(sp);

				if(exactSpawnLimits.ContainsKey(baseName))
					exactSpawnLimits[baseName]++;
				else
					exactSpawnLimits[baseName] = 1;
			}
			spawnLimit = spawns.Length;
		}
	}

	public void Enable()
	{
		if(!isSpawning)
		{
			// Resetting the timer makes the first spawn wait a full delay after enabling rather
			// than firing at once on a stale timestamp.
			lastSpawnTime = NetworkManager.time;
			isSpawning = true;
		}
	}
	
	// received from minions
	public void OnDamaged(Transform attacker, float amount)
	{
		if(attacker)
		{
			for(int i=0; i<minions.Count; i++)
			{
				AI ai = minions[i];
				if(ai && ai.gameObject.activeInHierarchy) ai.IAmBeingAttackedBy(attacker, amount);
			}
		}
	}

	// opens gates for spawners so they can spawn
	void OnGateOpen()
	{
		Enable();
	}
	
	// took is over from another spawner
	public void OnUpgradeFrom(TurretAI ai)
	{
		if(ai.spawner.tetherPoint)
		{
			// The tether point is copied over a coroutine because the new spawner's minions and
			// radii are only ready two frames later.
			StartCoroutine(SetTetherPoint(ai.spawner.tetherPoint.position));
		}
	}

	private IEnumerator SetTetherPoint(Vector3 point)
	{
		// wait for ship to appear
		yield return null;

		// wait for radii to update
		yield return null;

		Target(point, null);
	}

	public void Disable()
	{
		isSpawning = false;
		if(tetherPoint)
		{
			tetherPoint.position = transform.position;
		}
		// Rotation is reset, presumably because a Target call may have rotated the spawner.
		transform.localRotation = Quaternion.identity;
	}
	
	// one of our spawns was killed
	public void SpawnKilled(GameObject ob)
	{
		AI ai = ob.GetComponent<AI>();
		if(ai) minions.Remove(ai);
		// The object is removed even without an AI so the spawn count drops.
		spawned.Remove(ob);
	}

	public void OnSpawnBubblePop(GameObject ob)
	{
		ApplyTether(ob);
		spawned.Add(ob);
	}

	void Update () 
	{
		// can't spawn at design time
		if (!Application.isPlaying) return;

		if(Level.instance.Ended()) return;

		if(!Level.instance.Started()) return;

		// should only be server
		if(!NetworkManager.isMaster) return;

		// have to animate a spawn first, then later (in SpawnAnimFinished) spawn it.
		if(spawnAnimation && isSpawning)
		{
			// the plant might have been chopped or died since spawning started, so don't spawn if immature
			if(!plant || plant.mature)
			{
				if(NetworkManager.time > spawnAnimationTime)
				{
					spawnAnimation = false;
					lastSpawnTime = NetworkManager.time;
					// Removes only the first null entry. The interval branch does the same before
					// checking the limit.
					spawned.Remove (null);
					if(anim) anim.Play("finished giving birth");
					
					// The limit is checked again because other spawns may have hatched, for
					// example from bubbles, while the birth animation played.
					if(spawned.Count < spawnLimit)	// in case we got full while animating
					{
						// random position within spawnRadius of the spawn point
						Vector3 pos = spawnPoint ? spawnPoint.position : transform.position;
						Vector3 random = McTools.OnUnitCircle();
						// The distance is uniform between minRadius and spawnRadius. For example,
						// min 1, max 3 and Random.value 0.5 gives an offset of 2.
						random *= minRadius + (spawnRadius - minRadius) * Random.value;
						pos += random;
						
						// pick one of the list of spawnables
						GameObject spawnMe;
						int spawnNum = 0;
						
						// if we're spawning not randomly
						if(spawnInOrder)
						{
							// spawnNum records the prefab index so remote clients instantiate the
							// same entry from their own spawns array.
							spawnMe = spawns[spawnNum = spawnIndex];
							spawnIndex ++;
							if(spawnIndex >= spawns.Length) spawnIndex = 0;
						}
						else
						{
							// Random.value can be 1.0, which would make this index equal
							// spawns.Length.
							spawnMe = spawns[spawnNum = Mathf.FloorToInt(spawns.Length * Random.value)];
						}

						if(spawnMe != null)
						{
							if(!exactSpawns || CheckExactSpawn(spawnMe))
							{
								// do we need to find a point on the navmesh for the spawn?
								bool placed = false;

								NavMeshAgent nav = spawnMe.GetComponent<NavMeshAgent>();
								if(!nav)
								{
									// Spawns without a NavMeshAgent ignore the random offset and
									// appear exactly at the spawn point.
									pos = spawnPoint ? spawnPoint.position : transform.position;
									placed = true;
								}
								else
								{
									NavMeshHit hit;
									// Search radius is 10 units. If nothing is found, hit.position
									// is infinite and the spawn is skipped. The animation timer
									// has still been reset, so a full delay passes before the next
									// try.
									NavMesh.SamplePosition(pos, out hit, 10f, nav.walkableMask);

									// did we find nothing?
									if(float.IsInfinity(hit.position.x))
									{
										Debug.LogError("UNABLE TO SPAWN, NO WALKABLE NAVMESH: " + pos);
										Debug.DrawRay(pos, Vector3.up);
									}
									else
									{
										pos = hit.position;
										placed = true;
									}
								}

								if(placed)
								{
									// spawn bubble?
									if(spawnBubblePrefab)
									{
										GameObject bubble = RecycleManager.instance.InstantiateGameObject(spawnBubblePrefab.gameObject, pos, Quaternion.identity);
										SpawnBubble bubbleScript = bubble.GetComponent<SpawnBubble>();
										
										// don't use Cocoon, use autopop, bubble passes on tethering and spawn assignments
										bubbleScript.autopop = true;
										bubbleScript.spawnedBy = gameObject;
										bubbleScript.SetSpawn(spawnMe, 2);
										bubbleScript.ShowBubble(2);
										bubbleScript.noScore = true;

										bubbleScript.waveDebug = "SPAWNED FROM: " + name;

										// sync the spawn bubble creation
										if(NetworkManager.connected && stats.photonView)
										{
											PhotonView photonView = bubble.GetComponent<PhotonView>();
											// Remote clients build the bubble with the same view
											// ID so later network messages reach the matching
											// object.
											stats.photonView.RPC("RPCSpawnerBubble", PhotonTargets.Others, photonView.viewID, pos, spawnNum);
										}

										// The bubble adds to spawned only when it pops, so this
										// counts the pending spawn ahead of time with limit minus
										// one.
										if(spawned.Count >= (spawnLimit - 1)) spawnsFull = true;
									}
									// old, create spawn directly
									else
									{
										GameObject created = RecycleManager.instance.InstantiateGameObject(spawnMe, pos, Quaternion.identity);
										// Sent before ApplyTether so the spawn learns its owner
										// before tether settings are written.
										created.SendMessage("SpawnedBy", gameObject, SendMessageOptions.DontRequireReceiver);
										ApplyTether(created);
										
										Cocoon cocoon = created.GetComponent<Cocoon>();
										Stats createdStats = created.GetComponent<Stats>();
										if(createdStats) createdStats.noScoreThisTime = true;
										if(cocoon)
										{
											// get the cocoon to jump out of the plant a small amount
											Vector3 jumpMe = transform.forward * 1f;
											jumpMe.y = 1f;
											created.rigidbody.isKinematic = false;
											created.rigidbody.velocity = jumpMe;
										}

										spawned.Add(created);

										// sync the actual spawn creation
										if(NetworkManager.connected && stats.photonView)
										{
											PhotonView photonView = created.GetComponent<PhotonView>();
											// Sent after the local setup so clients mirror
											// position and prefab index. Clients run their own
											// tether and jump.
											stats.photonView.RPC("RPCSpawnerFinished", PhotonTargets.Others, photonView.viewID, pos, spawnNum);
										}

										if(spawned.Count >= spawnLimit) spawnsFull = true;
									}
								}
							}
						}
					}
				}
			}
		}
		// don't do the interval if we're a decoration spawner, only if animation is complete and we are waiting to do another one
		else if(isSpawning)
		{
			// the plant might have been chopped or died since spawning started, so don't spawn if immature
			if(!plant || plant.mature)
			{
				float spawnTime = spawnDelay;
				// A boost multiplier of 2 halves the delay, for example 3 seconds becomes 1.5. A
				// multiplier of zero would make the delay infinite.
				if(stats) spawnTime /= stats.boostMultiplier;
				if((NetworkManager.time - lastSpawnTime) > spawnTime)
				{
					spawned.Remove (null);

					if(spawned.Count < spawnLimit)
					{
						// if we became full during a frame where a spawn was destroyed, cycle the prefab so
						// we know we're full when rechecked later
						// this can't be done during the destroy op because of message passing
						// isn't that wacky?
						if(spawnsFull)
						{
							spawnsFull = false;
						}
						else
						{
							bool doit = true;
						
							// if it isn't a player spawner...
							if(isEnemy && Level.instance.GetEnemyCount() > 100) 
							{
								doit = false;
							}

							if(exactSpawns)
							{
								bool cycledOnce = false;
								doit = false;
								// Scans at most about two passes over spawns for a type still
								// under its exact limit. If none is found, doit stays false and
								// nothing spawns.
								while(!doit)
								{
									doit = CheckExactSpawn(spawns[spawnIndex]);

									if(!doit)
									{
										spawnIndex ++;
										if(spawnIndex > (spawns.Length - 1))
										{
											if(cycledOnce) break; // prevent infinite

											spawnIndex = 0;
											cycledOnce = true;
										}
									}
								}
							}

							if(doit)
							{
								if(anim) anim.Play("giving birth");
								if(sound) sound.Play ("giving birth");
							
								spawnAnimation = true;
								spawnAnimationTime = NetworkManager.time + animationDelay;
						
								// Clients only play the animation. The real object arrives later
								// through RPCSpawnerFinished or RPCSpawnerBubble.
								if(NetworkManager.connected) stats.photonView.RPC("RPCSpawnerStart", PhotonTargets.Others);
							}
						}
					}
					else
					{
						// spawned >= spawnLimit
						spawnsFull = true;
					}
				}
			}
		}

		// The show lists are switched only when the full state changes, not every frame.
		if(spawnsFull)
		{
			if(!setSpawnFull)
			{
				for(int i=0; i<showIfSpawnFull.Length; i++) showIfSpawnFull[i].SetActive(true);
				for(int i=0; i<showIfSpawnNotFull.Length; i++) showIfSpawnNotFull[i].SetActive(false);
				setSpawnFull = true;
			}
		}
		else
		{
			if(setSpawnFull)
			{
				setSpawnFull = false;
				for(int i=0; i<showIfSpawnFull.Length; i++) showIfSpawnFull[i].SetActive(false);
				for(int i=0; i<showIfSpawnNotFull.Length; i++) showIfSpawnNotFull[i].SetActive(true);
			}
		}
	}
	
	// called by upgrade to specify which object to take over in the minions
	public void UpgradeSpawner(GameObject upgraded)
	{
		foreach(GameObject ob in spawned)
		{
			// The upgraded object receives each existing spawn through SpawnHatched, which tethers
			// it there and adds it to that spawner's list.
			upgraded.SendMessage("SpawnHatched", ob, SendMessageOptions.DontRequireReceiver);
		}
	}

	// get a uinque string for the spawn to use for counting
	private string GetBaseName(GameObject ob)
	{
		// Item or cocoon-contained monster base names are used, so a cocoon and the monster it
		// hatches count as the same type. Otherwise the object name is used.
		string baseName = ob.name;

		Item item = ob.GetComponent<Item>();
		if(item) baseName = item.baseName;

		Cocoon cocoon = ob.GetComponent<Cocoon>();
		if(cocoon) 
		{
			Item cocoonItem = cocoon.monster.GetComponent<Item>();
			if(cocoonItem) baseName = cocoonItem.baseName;
		}

		return baseName;
	}

	/// <summary>
	/// Checks to see if we should spawn this item in exact spawn mode.
	/// </summary>
	/// <returns><c>true</c>, if exact spawn was checked, <c>false</c> otherwise.</returns>
	/// <param name="spawnMe">Spawn me.</param>
	private bool CheckExactSpawn(GameObject spawnMe)
	{
		int maximumAllowed = 0;

		string baseName = GetBaseName(spawnMe);
		
		if(exactSpawnLimits.ContainsKey(baseName))
			maximumAllowed = exactSpawnLimits[baseName];

		if(maximumAllowed < 1) return false;

		// count how many we have already
		IDictionary<string, int> existing = new Dictionary<string, int>();
		foreach (GameObject ob in spawned)
		{
			if(ob)
			{
				string existingBaseName = GetBaseName(ob);
			
				if(existing.ContainsKey(existingBaseName))
					existing[existingBaseName]++;
				else
					existing[existingBaseName] = 1;
			}
		}

		// if we don't have enough, do it
		if(!existing.ContainsKey(baseName) || existing[baseName] < maximumAllowed)
			return true;

		return false;
	}

	[RPC]
	void RPCSpawnerStart()
	{
		if(anim) anim.Play("giving birth");
	}
	
	// no need to call spawned.Add() here because that will happen when the spawn is revived
	[RPC]
	void RPCSpawnerFinished(int viewID, Vector3 pos, int spawnNum)
	{
		GameObject created = RecycleManager.instance.InstantiateGameObject(spawns[spawnNum], pos, Quaternion.identity, viewID);
		created.SendMessage("SpawnedBy", gameObject, SendMessageOptions.DontRequireReceiver);
		ApplyTether(created);

		// get the cocoon to jump out of the plant a small amount
		if(created.GetComponent<Cocoon>())
		{
			Vector3 jumpMe = transform.forward * 1f;
			jumpMe.y = 1f;
			created.rigidbody.isKinematic = false;
			created.rigidbody.velocity = jumpMe;
		}

		Stats stats = created.GetComponent<Stats>();
		if(stats) stats.noScoreThisTime = true;

		spawned.Add(created);
	}

	[RPC]
	public void RPCSpawnerBubble(int viewID, Vector3 pos, int spawnNum)
	{
		GameObject bubble = RecycleManager.instance.InstantiateGameObject(spawnBubblePrefab.gameObject, pos, Quaternion.identity, viewID);
		SpawnBubble bubbleScript = bubble.GetComponent<SpawnBubble>();
		
		// don't use Cocoon, use autopop, bubble passes on tethering and spawn assignments
		bubbleScript.autopop = true;
		bubbleScript.noScore = true;
		bubbleScript.spawnedBy = gameObject;
		bubbleScript.SetSpawn(spawns[spawnNum], 2);
		bubbleScript.ShowBubble(2);
	}
	
	// set spawn range on a particular spawnable object
	void ApplyTether(GameObject go)
	{
		// A tether range of -1 turns tethering off entirely, so the spawn is not added to minions
		// either.
		if(tetherRange == -1) return;

		AI ai = go.GetComponent<AI>();
		if(ai)
		{
			if(tetherPoint) 
			{
				ai.tether = tetherPoint;				
			}
			else
			{
				ai.tether = transform;
			}

			ai.sellPoint = GetComponent<PickupCollectionPoint>();

			ai.tetherRange = tetherRange;
			ai.tethered = true;
			
			// set ai to not destroy when owner is destroyed if required by editor
			ai.explodeOnLoseTether = spawnsDieWhenThisDoes;

			minions.Add(ai);
		}
	}
	
	// called by missions system (MissionTarget) and perhaps also TowerDefense when spawning enemies
	public void Target(Vector3 position, Collider col)
	{
		// set any soldiers in the spawned list to attack this object 
		foreach(AI ai in minions)
		{
			if(ai && ai is AISoldier)
			{
				AISoldier soldier = ai as AISoldier;
				
				if(col)
				{
					soldier.CommandAttack(col);
				}
				else
				{
					soldier.GotoPosition(position);
				}
			}
			// must explicitly check nulls, base AIThief wandering goes elsewhere (but hopefully only in TDs)
			if(col == null && ai && ai is AIThief)
			{
				(ai as AIThief).CommandGoto(position);
			}
		}
	}
	
	public void OnDisable()
	{
		if(enemyCounted)
		{
			if(Level.instance) Level.instance.LogDisabled(this);

			enemyCounted = false;
		}
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		if(minRadius > 0) Gizmos.DrawWireSphere(spawnPoint ? spawnPoint.position : transform.position, minRadius);
		Gizmos.DrawWireSphere(spawnPoint ? spawnPoint.position : transform.position, spawnRadius);
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(tetherPoint ? tetherPoint.position : transform.position, tetherRange);
	}

	public void OnRecycling()
	{
		StopAllCoroutines();
		// The list is replaced with a new one, but minions and exactSpawnLimits are kept across
		// recycling.
		spawned = new List<GameObject>();
		allSpawners.Remove(this);
	}

	public void OnReviveRecycled()
	{
		if(!ai && stats && isEnemy && Level.instance)
		{
			enemyCounted = true;
			// This passes stats where Start passes the spawner itself.
			Level.instance.LogSpawn(stats);
		}
		allSpawners.Add(this);
	}
}
