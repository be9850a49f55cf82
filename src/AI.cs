/*
 * Base behaviour for NavMesh-driven units. Wakeup and Startup cache components and name the unit.
 * Each StatsUpdate then handles the emerge animation, the level-ended and pauseAllAI checks, and
 * kickback. Next it calls the subclass hooks: AIUpdateFrame every frame, AIUpdate whenever
 * thinkWaitTime runs out, and AIAlwaysUpdate on a fixed tick. Last, it picks walk or idle
 * animation and agent speed from velocity. Movement requests go through MoveTo, which marks the
 * agent in the static pathPending map. CheckPathDestination watches that pending state and sets
 * pathStuck, so the next MoveTo resets the path. OnEnable, OnDisable and AIOnRecycling keep the
 * static allAI set and the level's enemy count paired.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AI : Controllable {
	internal NavMeshAgent agent;
	internal float creationTime;
	public bool debugThinking = false;
	public float walkSpeed;
	public float runSpeed;
	public bool controlAgent = true;
	internal GameObject spawnedBy;
	public bool waveSpawn = true;
	/// <summary>
	/// Only AGGRESSIVE changes behaviour here: StatsUpdate then uses the aggressive walk and idle
	/// clips and runSpeed instead of walkSpeed.
	/// </summary>
	public enum ThreatLevel { SAFE, THREATENED, AGGRESSIVE }

	public bool tethered;
	public Transform tether;
	public bool explodeOnLoseTether;

	internal PickupCollectionPoint sellPoint;

	internal PickupCollector fruitCollector;

	/// <summary>
	/// True between a Level.LogSpawn and the matching LogDisabled, so each spawn report is balanced
	/// by exactly one disable report.
	/// </summary>
	bool enemyCounted;
	/// <summary>
	/// Startup does the first spawn report and allAI registration. OnEnable repeats them only after
	/// this is set, which covers units re-enabled later.
	/// </summary>
	bool haveBeenThroughStartup;

	/// <summary>
	/// Divisor for walk animation speed. With velocity 3, globalAnimationSpeedModifier 1 and this
	/// set to 1.5, the walk clip plays at speed 2. Startup replaces non-positive values with
	/// walkSpeed, then 1.
	/// </summary>
	[CommentAttribute("at 1, the animation plays twice as fast as 2")]
	public float animationTargetWalkSpeed = -1f;

	public float tetherRange = 20f;
	
	/// <summary>
	/// CheckPathDestination sets it; MoveTo reads it to call ResetPath and re-issue the destination
	/// even when the target has not moved.
	/// </summary>
	bool pathStuck = false;//used for NavMesh freak out recovery
	[HideInInspector]
	public Vector3 lastMoveTarget;

	internal bool emerging = true;
	/// <summary>
	/// Time at which the emerge or birth clip ends; StatsUpdate returns early until
	/// NetworkManager.time passes it.
	/// </summary>
	float emergeTime = -1f;

	//alwaysupdate
	internal float alwaysUpdateTick = 0.1f;
	/// <summary>
	/// Real time since the previous AIAlwaysUpdate, including the overshoot past the tick.
	/// </summary>
	internal float alwaysUpdateDelta = 0.1f;
	float alwaysThinkWaitTime;

	internal float lastDestinationSetTime = 0f;
	float navigationFuckupPatienceTimer = 6f;
	/// <summary>
	/// Shared by every AI. MoveTo adds an entry, and CheckPathDestination removes it once the agent
	/// reports no pending path.
	/// </summary>
	internal static IDictionary<AI, bool> pathPending = new Dictionary<AI, bool>();
	/// <summary>
	/// Minimum spacing between two pathStuck flags, so a stuck agent is not reset on every check.
	/// </summary>
	float calculateForceTimeDelay = 4f;
	float lastCalculateForceTime = -1f;

	//animation
	float animationCheckDelay = 0.1f;
	float animationCheckTime;

	internal float turnDelay = 0.1f;

	internal Vector3 facePosition;


	//states
	internal bool stopped;

	internal Transform shotBy;
	[HideInInspector]
	public float thinkWaitTime = 0f;
	[HideInInspector]
	public Vector3 kickback;

	internal ThreatLevel threatLevel;
	internal Transform target;
	internal Collider targetCollider;
	internal float debugTime;

	/// <summary>
	/// Kept in step by Startup, OnEnable, OnDisable and AIOnRecycling.
	/// </summary>
	public static HashSet<AI> allAI = new HashSet<AI>();

	public static bool pauseAllAI = false;

	/// <summary>
	/// Static counter. An instance takes a number only while its idNumber is 0, so the number
	/// survives later Wakeup calls.
	/// </summary>
	static int idNumberSequence = 1;
	int idNumber = 0;

	public override void Wakeup() {
		base.Wakeup();

		// Outside play mode, only the base wakeup runs.
		if(!Application.isPlaying)
			return;

		creationTime = NetworkManager.time;

		sound = GetComponent<SoundController>();

		animQueue = GetComponent<AnimationQueue>();
		
		if(animQueue) {
			animQueue.SetWrapMode("walk", WrapMode.Loop);
			animQueue.SetWrapMode("walk aggressive", WrapMode.Loop);
			animQueue.SetWrapMode("idle", WrapMode.Loop);
			animQueue.SetWrapMode("idle aggressive", WrapMode.Loop);
		}
		
		agent = GetComponent<NavMeshAgent>();

		if(agent) {
			//so the bigger the AI are, the more prority they have
			agent.avoidancePriority = 99 - Mathf.FloorToInt(monsterSize * 10f);
		}

		// baseName is taken once from the instance name with "(Clone)" removed, so renaming to
		// baseName-id does not stack suffixes. For example, "Spider(Clone)" with id 7 becomes
		// "Spider-7".
		if(baseName == string.Empty) {
			baseName = name;
			baseName = baseName.Replace("(Clone)", string.Empty);
		}
		if(friendlyName == string.Empty)
			friendlyName = "FRIENDLY " + baseName;

		// A random offset of up to 0.1 s spreads AIAlwaysUpdate calls of different units across
		// frames.
		alwaysThinkWaitTime = Random.value * 0.1f;

		if(idNumber == 0)
			idNumber = idNumberSequence++;

		name = baseName + "-" + idNumber;

		if(agent && isMyNetworkObject) {
			agent.Resume();
		}
	}

	public override void Startup() {
		base.Startup();

		// Falls back to walkSpeed, then to 1. The initial Think is scheduled only when the
		// walkSpeed fallback already gave a positive value.
		if(animationTargetWalkSpeed <= 0)
			animationTargetWalkSpeed = walkSpeed;
		if(animationTargetWalkSpeed <= 0)
			animationTargetWalkSpeed = 1f;
		else
			Think(Random.value * 0.25f);

		if(!haveBeenThroughStartup) {
			haveBeenThroughStartup = true;
			if(isEnemy && Level.instance) {
				enemyCounted = true;
				Level.instance.LogSpawn(this);
			}
		}

		allAI.Add(this);

		fruitCollector = GetComponent<PickupCollector>();
	}

	public void OnEnable() {

		// Each time the unit is enabled, it restarts the emerge clip and sound and sets emergeTime
		// from the clip length.
		if(controlAgent) {
			
			if(animQueue == null)
				animQueue = GetComponent<AnimationQueue>();
			if(sound == null)
				sound = GetComponent<SoundController>();

			if(animQueue != null) {
				emergeTime = NetworkManager.time + animQueue.GetLength("emerge");
				animQueue.Stop();
				animQueue.Play("emerge", 1f, false);
			}
			if(sound) {
				sound.Play("emerge");
			}
		}



		// A re-enabled pooled unit re-registers here, because Startup's first-time block will not
		// run again.
		if(haveBeenThroughStartup) {
			if(isEnemy && Level.instance) {
				enemyCounted = true;
				Level.instance.LogSpawn(this);
			}
			allAI.Add (this);
		}

		if(agent && GateManager.instance)
			GateManager.instance.RegisterAgent(agent);

		alwaysThinkWaitTime = Random.value * 0.1f;
		// Schedules the first AIUpdate within 0.1 s, scaled by aiSpeedMultiplier.
		Think(Random.value * 0.1f);
	}

	public void OnDisable() {
		if(enemyCounted) {
			if(Level.instance) {
				Level.instance.LogDisabled(this);
			}
			enemyCounted = false;
		}

		if(agent && GateManager.instance)
			GateManager.instance.RemoveAgent(agent);

		allAI.Remove(this);
	}

	public void PlayBirthAnimation() {
		emerging = true;
		// Assumes animQueue is present. It switches back into the emerging state for the length of
		// the birth clip.
		animQueue.Play("birth", 1f, false);
		emergeTime = NetworkManager.time + animQueue.GetLength("birth");
	}

	internal virtual void MoveTo(Vector3 position) {
		if(!agent)
			return;

		float distFromTarget = (position - transform.position).magnitude;
		// If the target is already inside stoppingDistance plus radius, the stopping distance is
		// cleared and the unit only faces the point, without getting a new destination. For
		// example, with stoppingDistance 2 and radius 0.5, a point 2 units away takes this branch.
		if(distFromTarget < agent.stoppingDistance + agent.radius && agent.stoppingDistance > 0) {
			if(debugThinking)
				Debug.Log(name + " moving within stopping distance and radius");
			SetStoppingDistance(0);
			facePosition = position;
		} else {

			if(debugThinking)
				Debug.Log(name + " moving to " + position);

			if(float.IsNaN(position.x) || float.IsNaN(position.y) || float.IsNaN(position.z)) {
				Debug.LogError(name + " told to MoveTo NaN position: " + position);
			} else {
				// The destination is only rewritten when it moves by more than 0.01 or the path is
				// flagged stuck, which avoids a path recalculation on every call.
				if(((position - agent.destination).magnitude > 0.01f) || pathStuck) {
					if(pathStuck)
						agent.ResetPath();

					lastDestinationSetTime = NetworkManager.time;
					pathStuck = false;
					pathPending[this] = true;
					agent.destination = position;
					lastMoveTarget = position;
				}
				agent.enabled = true;
				agent.Resume();
				// Records only the first destination ever set; CheckPathDestination waits 0.2 s
				// after it before timing pending paths.
				if(firstDestinationSetTime == 0)
					firstDestinationSetTime = NetworkManager.time;
				
				facePosition = position;
			}
		}
	}

	internal virtual void SetStoppingDistance(float dist) {
		// Writes, and logs, only when the value actually changes.
		if(agent.stoppingDistance != dist) {
			if(debugThinking)
				Debug.Log(name + " setting stopping distance to: " + dist + " previous: " + agent.stoppingDistance);
			agent.stoppingDistance = dist;
		}
	}

	internal virtual void ResumeMovement() {
		// Has effect only after StopMovement set stopped.
		if(stopped) {
			if(debugThinking)
				Debug.Log(name + " resuming movement");
			stopped = false;
			agent.Resume();
		}
	}

	internal virtual void StopMovement() {
		if(debugThinking)
			Debug.Log(name + " stopping movement");
		stopped = true;
		agent.Stop();
	}

	internal virtual void SetAgentVelocity(Vector3 vel) {
		if(debugThinking)
			Debug.Log(name + " setting velocity to: " + vel);
		agent.velocity = vel;
	}

	internal virtual void SetAgentSpeed(float speed) {
		if(agent.speed != speed) {
			if(debugThinking)
				Debug.Log(name + " setting speed to: " + speed);
			agent.speed = speed;
		}
	}

	public override float Damage(Transform attacker, float amount, Vector3 location, DamageType type, Collider colliderHit, Vector3? origin) {
		float d = base.Damage(attacker, amount, location, type, colliderHit, origin);

		// Kickback scales with the share of maxHealth removed. For example, 25 damage on 100
		// maxHealth with kickbackMultiplier 2 gives 0.5 units along the origin-to-hit direction.
		// It accumulates until StatsUpdate applies and decays it.
		if((d > 0) && agent && origin != null) {
			float healthPerc = d / maxHealth;
			float kickbackModifier = ObjectManager.instance.kickbackMultiplier * healthPerc;
			Vector3 kickbackDir = (location - (Vector3)origin).normalized;
			kickback += kickbackDir * kickbackModifier;
		}

		return d;
	}

	public override void OnDamaged(Transform attacker, float amount) {
		// Damage the unit deals to itself triggers no reaction.
		if(attacker != transform) {
			ReactToDamage(attacker, amount);
		}
	}

	void ReactToDamage(Transform attacker, float amount) {
		if(!dead) {
			shotBy = attacker;

			IAmBeingAttackedBy(attacker, amount);

			if(animQueue) {
				animQueue.Play("hit", 1f, false);
			}
		}
	}
	
	/// <summary>
	/// Hooks for subclasses; this class calls IAmBeingAttackedBy from ReactToDamage.
	/// </summary>
	public virtual void IAmBeingAttackedBy(Transform _attacker, float damage) {
	}
	
	public virtual void HelpDefendAgainst(Transform _attacker, float amount) {
	}
	
	public void Attack() {
		Attack(null);
	}

	public virtual void Attack(Collider _col) {
		SetTarget(_col);
	}

	public virtual void AttackTransform(Transform t) {
		if(!t)
			return;

		// Targets the first non-trigger collider whose rigidbody is on the same layer as the
		// collider, and does nothing if none matches.
		Collider[] colliders = t.GetComponentsInChildren<Collider>();
		for(int i = 0; i < colliders.Length; i++) {
			if(!colliders[i].isTrigger && colliders[i].attachedRigidbody && colliders[i].gameObject.layer == colliders[i].attachedRigidbody.gameObject.layer) {
				Attack(colliders[i]);
				return;
			}
		}
	}

	public virtual void SetTarget(Collider _col) {
		// The weapon is notified only when the collider actually changes.
		if(_col != targetCollider && weapon) {//this is required to determine which things can be reached for an attack
			weapon.ChangedTarget(_col);
		}

		targetCollider = _col;
		// target becomes the rigidbody's transform rather than the collider's own; a null collider
		// clears both fields.
		if(targetCollider && targetCollider.attachedRigidbody) {
			target = targetCollider.attachedRigidbody.transform;
		} else if(targetCollider && targetCollider.rigidbody) {
			target = targetCollider.rigidbody.transform;
		} else {
			target = null;
		}
	}

	public void Think(float f) {
		if(ObjectManager.instance) { 
			// aiSpeedMultiplier scales every think delay. If AIUpdate never calls Think,
			// thinkWaitTime stays negative and AIUpdate runs every frame.
			thinkWaitTime = f * ObjectManager.instance.aiSpeedMultiplier;
		} else {
			thinkWaitTime = f;
		}
	}
	
	public virtual void AIUpdate() {}

	public virtual void AIAlwaysUpdate() {}

	public virtual void AIUpdateFrame() {}
	
	public virtual void XOnMouseDown(){}

	public virtual void XOnMouseUp() {
		if(isEnemy)
			Interaction.instance.CommandAttack(this);
	}

	public void CheckPathDestination() {
		if(agent.pathPending) {
			if(debugThinking)
				Debug.Log(name + " path pending: " + (NetworkManager.time - lastNotPendingTime));
			// Timing starts 0.2 s after the first destination. The unit is flagged stuck when the
			// path has been pending for more than navigationFuckupPatienceTimer (6 s) and the last
			// flag was over calculateForceTimeDelay (4 s) ago.
			if(firstDestinationSetTime != 0 && NetworkManager.time - firstDestinationSetTime > 0.2f) {
				if(lastNotPendingTime == 0)
					lastNotPendingTime = NetworkManager.time;

				if(NetworkManager.time - lastNotPendingTime > navigationFuckupPatienceTimer && NetworkManager.time - lastCalculateForceTime > calculateForceTimeDelay) {
					pathStuck = true;
					lastCalculateForceTime = NetworkManager.time;
				}
			}
		} else {
			if(pathPending.ContainsKey(this))
				pathPending.Remove(this);
			// Any frame with no pending path restarts the stuck timer.
			lastNotPendingTime = NetworkManager.time;
		}
	}

	private float lastNotPendingTime = 0;

	private float firstDestinationSetTime = 0;

	private float lastGoodTime = 0;
	public bool CheckPathToTarget(float distance) {
		// Returns false only when a finished partial path exists, a target is set, more than 2 s
		// have passed since the last good result, and the horizontal gap between path end and
		// target bounds is at least distance. For example, a gap of 3 with distance 2 gives false.
		if(!agent.pathPending && targetCollider && agent.pathStatus == NavMeshPathStatus.PathPartial) {
			if(NetworkManager.time - lastGoodTime > 2f) {
				Vector3 end = agent.pathEndPosition;
				Vector3 goal = targetCollider.ClosestPointOnBounds(end);
				
				Vector3 distanceVector = end - goal;
				distanceVector.y = 0;
				if(distanceVector.magnitude < distance) {
					lastGoodTime = NetworkManager.time;
					return true;
				} else {
					return false;
				}
			} else {
				return true;
			}
		} else {
			return true;
		}
	}

	public override void StatsUpdate() {
		if(Level.instance && !Level.instance.Started()) {
			return;
		}

		base.StatsUpdate();
		// While emerging, nothing below runs; the end of the emerge plays "hello" and schedules a
		// think within 0.25 s.
		if(emerging) {
			if(animQueue == null) {
				emerging = false;
				if(sound)
					sound.Play("hello");
			} else if(NetworkManager.time > emergeTime) {
				emerging = false;
				if(sound)
					sound.Play("hello");
				Think(Random.value * 0.25f);
			} else {
				return;
			}
		}

		
		if(Level.instance && Level.instance.Ended()) {
			if(agent) 
				agent.Stop();
			return;
		}
		
		if(pauseAllAI) {
			if(weapon && weapon.isAttacking)
				weapon.StopAttack();
			if(agent)
				agent.Stop();
			return;
		}

		// In networked play kickback is discarded. Offline it is applied through agent.Move and
		// then eased toward zero by kickbackDecaySpeed.
		if(NetworkManager.connected) {
			kickback = Vector3.zero;
		} else if(agent && agent.enabled) {
			agent.Move(kickback);
			kickback = Vector3.Lerp(kickback, Vector3.zero, Time.deltaTime * ObjectManager.instance.kickbackDecaySpeed);
		}

		if(dead)
			return;
		
		if(!transform) {
			return;
		}

		// Targets that became inactive are dropped before the subclass hooks see them.
		if(target && !target.gameObject.activeInHierarchy) {
			target = null;
		}
		if(targetCollider && !targetCollider.gameObject.activeInHierarchy) {
			targetCollider = null;
		}
		
		AIUpdateFrame();
		
		debugTime = NetworkManager.time;
		
		thinkWaitTime -= Time.deltaTime;
		alwaysThinkWaitTime -= Time.deltaTime;

		if(thinkWaitTime < 0) {
			AIUpdate();
		}

		if(alwaysThinkWaitTime < 0) {
			// With a 0.1 tick and a wait time that reached -0.03, the delta is 0.13 and the next
			// call is 0.1 away.
			alwaysUpdateDelta = -alwaysThinkWaitTime + alwaysUpdateTick;
			alwaysThinkWaitTime = alwaysUpdateTick;
			AIAlwaysUpdate();
		}

		// The SLOW effect halves both the agent speed and the idle clip speed.
		float tmpSpeedFactor = HasEffect(Damageable.StatsEffect.SLOW) ? 0.5f : 1;
		
		if(agent && !dead && !emerging && controlAgent) {
			if(animationTargetWalkSpeed == 0) {
				Debug.LogError(name + " has a target walk speed of 0! This will give NaNcat");
				animationTargetWalkSpeed = 1;
			}

			if(float.IsNaN(agent.velocity.magnitude) || float.IsInfinity(agent.velocity.magnitude)) {
				//NaN, or Infinity
				return;
			} else {
				if(animQueue && NetworkManager.time >= animationCheckTime) {
					float animationTime = animationCheckDelay;

					Vector3 velocity = agent.velocity;
					// Copies owned elsewhere animate from the synced velocity, because their local
					// agent is not driving them.
					if(!isMyNetworkObject && photonView) {
						velocity = networkVelocity;
					}

					velocity.y = 0;
					float modifiedWalkSpeed = animQueue.globalAnimationSpeedModifier * animationTargetWalkSpeed;
					float velocityMagnitude = velocity.magnitude;

					if(velocityMagnitude > 0.01f) {
						if(threatLevel == ThreatLevel.AGGRESSIVE) {
							animationTime = animQueue.Play("walk aggressive", velocityMagnitude / modifiedWalkSpeed, true, true);
							SetAgentSpeed(runSpeed * tmpSpeedFactor);
						} else {
							animationTime = animQueue.Play("walk", velocityMagnitude / modifiedWalkSpeed, true, true);
							SetAgentSpeed(walkSpeed * tmpSpeedFactor);
						}
						
						if(sound)
							sound.Play("walk", Mathf.Clamp01(velocityMagnitude / modifiedWalkSpeed));
					} else {
						if(threatLevel == ThreatLevel.AGGRESSIVE) {
							animationTime = animQueue.Play("idle aggressive", tmpSpeedFactor, true, true);
						} else {
							animationTime = animQueue.Play("idle", tmpSpeedFactor, true, true);
						}
					}

					// Whatever length the clip reports, the next animation check happens at most
					// 0.1 s later.
					if(animationTime > animationCheckDelay)
						animationTime = animationCheckDelay;

					animationCheckTime = NetworkManager.time + animationTime;
				}
			}


			TurnToTarget();
		}
	}

	public virtual void TurnToTarget() {
	}

	public void SpawnedBy(GameObject go) {
		spawnedBy = go;
		if(idNumber == 0)
			idNumber = idNumberSequence++;
		// Puts the spawner's name in the unit name for identification.
		name = baseName + "-" + idNumber + " (" + go.name + ")";
	}
	
	public override void OnDestroyStats() {
		AIOnRecycling();
	}

	public override void AIOnRecycling() {
		// Notifies the spawner through SpawnKilled, closes the level's enemy count, and leaves
		// allAI before the object goes back to the pool.
		base.AIOnRecycling();
		if(spawnedBy) {
			spawnedBy.SendMessage("SpawnKilled", gameObject, SendMessageOptions.DontRequireReceiver);
			spawnedBy = null;
		}
		if(enemyCounted) {
			if(Level.instance) {
				Level.instance.LogDisabled(this);
			}
			enemyCounted = false;
		}

		allAI.Remove(this);

		ResetExclude();
	}
	
	public override void AIOnReviveRecycled() {
		base.AIOnReviveRecycled();
		// A revived unit gets a fresh creationTime and drops any leftover path.
		creationTime = NetworkManager.time;
		if(agent)
			agent.ResetPath();
	}

	public override void StatsSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if(stream.isReading) {
			networkVelocity = (Vector3)stream.ReceiveNext();
			// Incoming velocity is clamped to twice runSpeed. For example, with runSpeed 5 a
			// received speed of 14 is scaled to 10.
			if(networkVelocity.magnitude > runSpeed * 2)
				networkVelocity = networkVelocity.normalized * runSpeed * 2;
		} else {
			stream.SendNext(agent.velocity);
		}
	}

	public override void UpdatePositionFromNetwork() {
		base.UpdatePositionFromNetwork();
		if(networkHaveData && !immobile && agent && agent.angularSpeed > 1) {
			// The blend rate follows agent.angularSpeed. At 361 deg/s the lerp factor is
			// Time.deltaTime times 1.
			transform.rotation = Quaternion.Lerp(transform.rotation, networkRotation, Time.deltaTime * ((agent.angularSpeed - 1) / 360));
		}
	}

	public virtual void AIOnMasterClientSwitched(PhotonPlayer newMaster) {
	}
	
	public void OnMasterClientSwitched(PhotonPlayer newMaster) {
		// The subclass hook runs only on the owner of a unit that has an agent.
		if(agent && isMyNetworkObject)
			AIOnMasterClientSwitched(newMaster);
	}
}
