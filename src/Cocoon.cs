/*
 * A cocoon item that starts bursting when it touches ground, or after about three seconds without
 * touching it. It then plays its open animation and, once hatched, spawns its monster on the
 * nearest walkable navmesh point. Only the network master runs the timers and spawns. It sends
 * RPCs so other clients make the same monsters, play the effects and activate the scene object. As
 * an enemy, it is logged with the level while enabled, and the recycling hooks reset its state for
 * reuse.
 */
using UnityEngine;

public class Cocoon : Item {
	[HideInInspector]
	public Transform target;
	public GameObject monster;
	public GameObject hatchEffect;
	public Animation anim;
	public int numberSpawned = 1;
	public bool waveSpawn = true;
	/// <summary>
	/// True while logged with Level.LogSpawn, so OnDisable reports it once.
	/// </summary>
	bool enemyCounted = false;

	private SoundController sound;
	private Stats stats;
	int groundLayer;
    /// <summary>
    /// Seconds left before a burst is forced without ground contact; OnRecycling resets it to 3.
    /// </summary>
    float hatchWithoutCollisionTimer = 3;
	GameObject spawnedBy;
	/// <summary>
	/// Set when the spawner's spawnsDieWhenThisDoes is on. The cocoon is then consumed once that
	/// spawner is destroyed or inactive.
	/// </summary>
	bool tethered;
    float timeToHatch;
    float timeToExplode;
    bool burst = false;
    public bool isEnemy = true;
	public float hatchTime = 5;
	public string openAnimation = string.Empty;
	public GameObject activateObjectInScene;

	void Awake(){
		groundLayer = LayerMask.NameToLayer("GROUND");
		if (activateObjectInScene){
			activateObjectInScene.SetActive(false);
		}
	}

	void Start () {
		// Playing, sampling and stopping poses the model at the open clip's first frame without
		// running it.
		if (anim && openAnimation != string.Empty){
			anim.Play(openAnimation);
			anim.Sample();
			anim.Stop();
		}
		stats = GetComponent<Stats>();
		sound = GetComponent<SoundController>();
		// Copies the name in whichever direction is empty, so item and Stats share one name when
		// either has one.
		if (baseName == string.Empty){
			baseName = stats.baseName;
		}
		if (stats.baseName == string.Empty){
			stats.baseName = baseName;
		}
		if (isEnemy && Level.instance){
			enemyCounted = true;
			Level.instance.LogSpawn(this);
		}
    }

	public void OnDisable(){
		if (enemyCounted){
			if (Level.instance){
				Level.instance.LogDisabled(this);
			}
			enemyCounted = false;
		}
	}

	public void SpawnedBy(GameObject go){
		Spawner spawner = go.GetComponent<Spawner>();
		if (spawner != null && spawner.spawnsDieWhenThisDoes){
			tethered = true;
		}
		spawnedBy = go;
	}

	void OnCollisionEnter(Collision col){
		if (Level.instance && !Level.instance.Started()){
			return;
		}
        // Ground hits on an inactive object are ignored.
        if (col.gameObject.layer == groundLayer && gameObject.activeInHierarchy){
            StartBurst();
		}
	}

	public void XOnMouseDown(){
		Interaction.instance.CommandAttack(GetComponent<Stats>());
	}

	void Update () {
		// Tether checks run before the level and enemy-cap checks, so an orphaned cocoon is
		// consumed even while hatching is paused.
		if (NetworkManager.isMaster && tethered){
			if (spawnedBy == null || !spawnedBy.activeInHierarchy){
				Consume();
				return;
			}
		}
		
		if (Level.instance && !Level.instance.Started()){
			return;
		}

		// No hatching progress while the level holds more than 120 enemies.
		if (Level.instance && Level.instance.GetEnemyCount() > 120){
			return;
		}

		if (NetworkManager.isMaster) {
			if (burst) {
				// After the hatch time, BurstOpen runs if network time is past timeToExplode.
				// Otherwise timeToExplode is set to the end of the "hit the ground" clip, or to
				// now without anim, and that clip plays.
				if (NetworkManager.time > timeToHatch) {
					if (NetworkManager.time > timeToExplode) {
						BurstOpen ();
					} else {
						timeToExplode = NetworkManager.time + (anim ? anim ["hit the ground"].length : 0);
						if (anim) {
							anim.Play ("hit the ground");
						}
					}
				}
			} else {
				if (hatchWithoutCollisionTimer < 0) {
					StartBurst ();
				} else {
					hatchWithoutCollisionTimer -= Time.deltaTime;
				}
			}
		}

	}

	void StartBurst () {
		// Only the master starts a burst, and the burst flag turns repeat ground hits into no-ops.
		if (NetworkManager.isMaster) {
			if (burst) {
				return;
			}
			if (sound) {
				sound.Play ("start burst");
			}
			burst = true;
			if (openAnimation != string.Empty) {
				anim.Play (openAnimation);
				// The clip length overwrites hatchTime, so the inspector value counts only when
				// openAnimation is empty.
				hatchTime = anim [openAnimation].length;
			}
			timeToHatch = NetworkManager.time + hatchTime;
		}
	}

	[RPC]
	void RPCStartBurst() {
		if (burst) {
			return;
		}
		if (sound) {
			sound.Play ("start burst");
		}
		burst = true;
		if (openAnimation != string.Empty) {
			anim.Play (openAnimation);
			hatchTime = anim [openAnimation].length;
		}
		timeToHatch = NetworkManager.time + hatchTime;
	}

    void BurstOpen () {
        if (NetworkManager.isMaster) {
            if (sound) {
                sound.Play("burst open");
            }
            if (monster) {
                NavMeshAgent agent = monster.GetComponent<NavMeshAgent>();
                if (agent) {
                    NavMeshHit hit;
                    // Searches within 10 units on the agent's walkable areas. An infinite x marks
                    // that no point was found, and then nothing spawns.
                    NavMesh.SamplePosition(transform.position, out hit, 10, agent.walkableMask);
                    if (float.IsInfinity(hit.position.x)) {
						Debug.LogError ("UNABLE TO SPAWN, NO WALKABLE NAVMESH: " + transform.position);
					} else {
						for (int i=0; i<numberSpawned; i++){
							GameObject go = RecycleManager.instance.InstantiateGameObject (monster, hit.position, transform.rotation);
							if (spawnedBy !=null) {
								spawnedBy.SendMessage ("SpawnHatched", go, SendMessageOptions.DontRequireReceiver);
							}
							LevelManager.instance.RecordSpeciesEncountered (go);
							AI ai = go.GetComponent<AI> ();
							if (ai) {
                                if (target != null) {
                                    ai.AttackTransform(target);
                                }
								if (stats) {
									// Scales the spawn's starting health by the cocoon's remaining
									// health and rounds it. For example, 100 with the cocoon at 30
									// of 60 health gives 50.
									ai.startingHealthPercentage = Mathf.RoundToInt(ai.startingHealthPercentage * stats.health / stats.maxHealth);
								}
								ai.waveSpawn = waveSpawn;
								if (spawnedBy){
									ai.spawnedBy = spawnedBy;
								}
								GameEventManager.instance.OnSpawn (ai);
								ai.PlayBirthAnimation ();
							}
							if (stats && stats.noScoreThisTime) {
								Stats st = go.GetComponent<Stats> ();
								if (st) {
									st.noScoreThisTime = true;
								}
							}
							
							//network
							if (NetworkManager.connected && stats && stats.photonView) {
								PhotonView monsterView = go.GetComponent<PhotonView> ();
								if (!monsterView) {
									Debug.LogError ("NO photon view on " + monster.name);
								} else {
									// Clients create the monster with the master's view ID, so
									// both copies share one network identity.
									stats.photonView.RPC ("RPCCocoonSpawn", PhotonTargets.Others, hit.position, transform.rotation, monsterView.viewID);
								}
							}
						}
						if (NetworkManager.connected && stats && stats.photonView) {
							stats.photonView.RPC ("RPCCocoonBurst", PhotonTargets.Others, hit.position, transform.rotation);
						}
						if (hatchEffect) {
							RecycleManager.instance.InstantiateGameObject (hatchEffect, hit.position, transform.rotation);
						}
					}

				}
			}
			// Runs even if nothing spawned; the cocoon is consumed either way.
			if (activateObjectInScene){
				if (NetworkManager.connected && stats && stats.photonView) {
					stats.photonView.RPC ("RPCCocoonActivate", PhotonTargets.Others);
				}
				activateObjectInScene.SetActive(true);
			}
			
			Consume ();
		}
    }

	[RPC]
	void RPCCocoonSpawn(Vector3 pos, Quaternion rot, int viewID) {
		GameObject go = RecycleManager.instance.InstantiateGameObject (monster, pos, rot, viewID);
		if (stats && stats.noScoreThisTime) {
			Stats st = go.GetComponent<Stats> ();
			if (st) {
				st.noScoreThisTime = true;
			}
		}
	}

	[RPC]
	void RPCCocoonActivate() {
		if (activateObjectInScene){
			activateObjectInScene.SetActive(true);
		}
	}

	[RPC]
	void RPCCocoonBurst(Vector3 pos, Quaternion rot) {
		if (sound) {
			sound.Play ("burst open");
		}
		if (hatchEffect) {
			RecycleManager.instance.InstantiateGameObject (hatchEffect, pos, rot);
		}
	}

    void Consume () {
		// Disables updates, reports the kill, then hands the object to RecycleManager; OnRecycling
		// re-enables it.
		enabled = false;
		GameEventManager.instance.OnKill (this);
		RecycleManager.instance.Recycle(gameObject);
	}
		
	public void OnRecycling () {
        // Tells the spawner this spawn is gone, then clears the timer, burst and tether state for
        // the next use.
        if (spawnedBy) {
            spawnedBy.SendMessage ("SpawnKilled", gameObject, SendMessageOptions.DontRequireReceiver);
        }
        hatchWithoutCollisionTimer = 3;
		burst = false;
		tethered = false;
		spawnedBy = null;
		enabled = true;
        gameObject.SetActive (false);
	}

	public void OnReviveRecycled(){
		// Mirrors Start for a pooled reuse. It reposes the model and logs the spawn again, which
		// OnDisable undid.
		if (anim && openAnimation != string.Empty){
			anim.Play(openAnimation);
			anim.Sample();
			anim.Stop();
		}
		if (isEnemy && Level.instance){
			enemyCounted = true;
			Level.instance.LogSpawn(this);
		}
	}
}
