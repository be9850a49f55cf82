/*
 * Runs a mode-driven soldier AI that picks targets, chases them, attacks, holds ground near a
 * tether, gathers seeds and sells fruit. AIUpdate is the owner's decision step: it reads `mode`,
 * runs the matching action method, and that method usually sets the next `mode` and hands a delay
 * to Think. AIAlwaysUpdate runs alongside it to enforce the tether leash, path reachability,
 * invulnerable targets and minimum-range back-off. Outside calls (Attack, the CommandAttack
 * overloads, GotoPosition, IAmBeingAttackedBy, AttackOfOpportunity) rewrite the target fields and
 * `mode`, which the next AIUpdate acts on. Attacks and stops are repeated on other clients through
 * RPCs, and siege units enter siege in FindAction and leave it through the ResumeMovement override
 * and the SIEGE_OFF case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class AISoldier : AI {

	public AudioClip[] attackSounds;
	/// <summary>
	/// When set and a Booster exists, Wakeup records a normal and a doubled booster range, and
	/// FindAction enters siege on reaching attack range. AIAlwaysUpdate also skips its
	/// minimum-range back-off for siege units.
	/// </summary>
	public bool siegeMode = false;
	/// <summary>
	/// True from SiegeOn until the SIEGE_OFF case in AIUpdate clears it; while true, ResumeMovement
	/// starts the siege exit instead of calling the base implementation.
	/// </summary>
	private bool siegeOn = false;

	public float detectionRange = 10;
	public bool turnWhileAttacking = true;
	
    /// <summary>
    /// Only read by AcquireNewTarget for an untethered soldier; when false, the search radius
    /// becomes 900 instead of detectionRange.
    /// </summary>
    public bool useDetectionRange;
    /// <summary>
    /// Point walked to while the target is out of sight or out of chase range; FindAction fills it
    /// with the closest point on the target's bounds.
    /// </summary>
    public Vector3 lastKnown;

	public LayerMask defendMe;
	/// <summary>
	/// AcquireNewTarget searches these masks in a fixed order: priorityTarget, then attackMe, then
	/// seeds (if the fruit collector has room), then attackIfNothingElse, and finally defendMe for
	/// patrolling.
	/// </summary>
	public LayerMask attackMe;
	public LayerMask attackIfNothingElse;
	public LayerMask seed;

	/// <summary>
	/// Passed as the view-angle limit to every FindClosestTargetInAngle call.
	/// </summary>
	public float spotAngle = 90f;

	/// <summary>
	/// Current state; AIUpdate switches on it and AIAlwaysUpdate checks it. SerializeField makes it
	/// visible in the Unity inspector.
	/// </summary>
	[SerializeField] private Mode mode = Mode.IDLE;
	/// <summary>
	/// Mode to go back to after ATTACK_OF_OPPORTUNITY. It is only written when entering that mode
	/// from a different one, so repeated opportunistic attacks do not overwrite it with
	/// ATTACK_OF_OPPORTUNITY itself.
	/// </summary>
	private Mode lastMode = Mode.IDLE;
	/// <summary>
	/// Mode held when the siege exit began; the SIEGE_OFF case restores it only if it was
	/// GOTO_ORDER, and goes to IDLE otherwise.
	/// </summary>
	private Mode siegeOffMode = Mode.IDLE;

	public bool patrol = true;
	public bool willSellFruit = true;
	public bool needLineOfSight;

	/// <summary>
	/// Time SENTRY was entered; after 10 seconds in SENTRY, AIUpdate falls back to IDLE.
	/// </summary>
	private float sentryTime;
	/// <summary>
	/// FindAction keeps walking to lastKnown while the time since lastSeen is under patience.
	/// Example: patience 10 and last seen at t=100 means it is still searching at t=109, and at
	/// t=111 it plays "lost him" and goes IDLE.
	/// </summary>
	private float lastSeen;
	public float patience = 10;
	
	
	/// <summary>
	/// Horizontal distance from the eye (barrel end or transform) to the closest point on the
	/// target's bounds, as last measured by FindAction or AttackAction.
	/// </summary>
	public float enemyRange;
	private float fastTargetTrackDistance = 5f; // how far away a target needs to be for them to stay worth tracking as fast as possible

	public LayerMask priorityTarget;

	private TurretGimbal gimbal;
	private Booster booster;

	/// <summary>
	/// Booster ranges, set in Wakeup only for siege units. With a booster range of 5, siege gives
	/// 10. SiegeOn applies the siege value and ResumeMovement restores the normal one.
	/// </summary>
	private int normalBoosterRange;
	private int siegeBoosterRange;

	/// <summary>
	/// Only used for the red gizmo. FindAction stores the closest bounds point here, while
	/// AttackAction and TurnToTarget store the collider centre.
	/// </summary>
	private Vector3 lastTargetPosition;
	/// <summary>
	/// Throttles the AcquireNewTarget call inside FindAction to at most one per second.
	/// </summary>
	private float lastSeekTime;
	/// <summary>
	/// For melee weapons, the base collider of a targeted turret. When set, it replaces the target
	/// collider for range checks and hits.
	/// </summary>
	private Collider turretBaseCollider;
	/// <summary>
	/// When a melee soldier's revenge target is a Player, FindAction drops that revenge once
	/// revengeForgetTime seconds (40 by default) have passed since lastAttackedTime.
	/// </summary>
	private float lastAttackedTime;
	internal float revengeForgetTime = 40f;

	/// <summary>
	/// A set commandTarget or revengeTarget stops FindAction's periodic retargeting. commandTarget
	/// also stops IAmBeingAttackedBy from switching targets, and it is pulled from a tether's
	/// TurretAI. commandCollider and revengeCollider are the two colliders FireMultiAttack tries
	/// first.
	/// </summary>
	internal Transform commandTarget;
	private Collider commandCollider;
	private Transform revengeTarget;
	private Collider revengeCollider;
	/// <summary>
	/// Destination of a GOTO_ORDER. AIAlwaysUpdate also tests it against the tether so that an
	/// order inside the leash is not cut short.
	/// </summary>
	internal Vector3 gotoTarget;

	private float selfHealingTimer;
	public float selfHealingDelay = 5f;

	/// <summary>
	/// Last position with no NaN coordinate; AIUpdate puts the soldier back here when it finds a
	/// NaN position.
	/// </summary>
	private Vector3 lastGoodPos;
	/// <summary>
	/// Time the agent was first seen nearly stopped at the end of its path; zero means not started.
	/// AttackAction resets it.
	/// </summary>
	private float timeAtEndOfPath;
	/// <summary>
	/// Set when the soldier stalls at the end of its path for longer than the weapon's attackDelay.
	/// It lets IAmBeingAttackedBy swap revenge to a different attacker.
	/// </summary>
	private bool cannotReachTarget;
	/// <summary>
	/// Only gates extra trace logs at the start and end of the two update methods.
	/// </summary>
	private bool crazydebug;

	/// <summary>
	/// TO_GOTO_TARGET and GOTO_TARGET both run FindAction, and TO_ATTACK_TARGET and ATTACK_TARGET
	/// both run AttackAction. On its first pass, FindAction turns TO_GOTO_TARGET into GOTO_TARGET
	/// without a path check; later GOTO_TARGET passes check the path.
	/// </summary>
	enum Mode {
		IDLE,
		TO_GOTO_TARGET,
		GOTO_TARGET,
		TO_ATTACK_TARGET,
		ATTACK_TARGET,
		WANDERING,
		TO_DEFEND_TARGET,
		DEFEND_TARGET,
		ATTACK_TIMER,
		RETURN_HOME,
		GOTO_ORDER,
		SELL_FRUIT,
		SENTRY,
		TETHER_STOP,
		TETHER_STOP_ANGRY,
		TO_SEED,
		RETURN_SENTRY,
		ATTACK_OF_OPPORTUNITY,
		SIEGE_OFF
	}


	/// <summary>
	/// newTarget is computed before base.Attack so that it compares against the previous target and
	/// collider. The mode is reset to TO_GOTO_TARGET only for a new target or from IDLE, so
	/// re-attacking the current target keeps an ongoing ATTACK_TARGET. The turret base is cleared
	/// so that FindAction and AttackAction look it up again.
	/// </summary>
	public override void Attack(Collider _col) {
		bool newTarget = (target == null || targetCollider != _col);
		base.Attack(_col);

		if (debugThinking) {
			Debug.Log(name + " attack: " + _col + " r? " + _col.attachedRigidbody);
		}
		// If base.Attack leaves no target, the only effect of this method is clearing the turret
		// base.
		if (target != null) {
			lastKnown = target.position;
			if (newTarget || mode == Mode.IDLE) {
				mode = Mode.TO_GOTO_TARGET;
			}
            if (gimbal) {
                gimbal.Target(targetCollider);
            }
			lastSeen = NetworkManager.time;
		}
		turretBaseCollider = null;
	}

	#region attackOfOpportunity
	// melee attacker doing an attack, as opposed to their usual pursuit and attack routine
	public void AttackOfOpportunity(Collider col) {
		// Does nothing once the level has ended or while all AI is paused.
		if (Level.instance.Ended()) {
			return;
		}
		if (pauseAllAI) {
			return;
		}
		// Layer test: the collider's layer bit must be in the union of the three attack masks; for
		// example, layer 9 gives 1 << 9 = 512, which must be set in one of them.
		if (!dead && gameObject.activeInHierarchy && weapon && weapon.CanAttack() && ((1 << col.gameObject.layer) & (attackMe | attackIfNothingElse | priorityTarget)) != 0) {
			// The Stats component is looked up on the collider's own rigidbody, or otherwise on
			// its attached rigidbody; colliders with neither are ignored.
			Rigidbody rb = col.rigidbody;
			if (!rb) {
				rb = col.attachedRigidbody;
			}
			if (rb) {
				Stats stat = rb.GetComponent<Stats>();
				if (stat && !stat.dead) {
					
					// The lock time is read before the attack fires and later passed to Think.
					float extraTime = weapon.GetAttackAnimationLockTime();
					
					Vector3 targ = col.bounds.center;

					weapon.WeaponAttack(targ, col);
					// Other clients replay the hit through RPCWeaponAttack. The view id and
					// collider index stay 0 when the target has no photonView.
					if (NetworkManager.connected) {
						int id = 0;
						int ind = 0;
						if (stat.photonView) {
							id = stat.photonView.viewID;
							ind = stat.GetColliderIndex(col);
						}
						photonView.RPC("RPCWeaponAttack", PhotonTargets.Others, targ, id, ind, weapon.fastFireModifier);
					}
					if (debugThinking) {
						Debug.Log(name + " made an attack of opportunity, waiting " + extraTime);
					}
					Think(extraTime);

					// Melee weapons with attackWhileMoving keep walking; every other weapon halts
					// and zeroes its velocity.
					MeleeAttack melee = weapon as MeleeAttack;
					if (melee && melee.attackWhileMoving) {
					}
					else {
						StopMovement();
						SetAgentVelocity(Vector3.zero);
					}
					// Keeps the mode that was interrupted so that the next AIUpdate can return to
					// it.
					if (mode != Mode.ATTACK_OF_OPPORTUNITY) {
						lastMode = mode;
					}

					mode = Mode.ATTACK_OF_OPPORTUNITY;
				}
			}
		}
	}
	#endregion
	/// <summary>
	/// Caches the optional TurretGimbal and Booster. Siege ranges are recorded only if siegeMode is
	/// already set when this runs.
	/// </summary>
	public override void Wakeup() {
		base.Wakeup();

		gimbal = GetComponent<TurretGimbal>();
		booster = GetComponent<Booster>();

		if (siegeMode && booster) {
			normalBoosterRange = booster.range;
			siegeBoosterRange = booster.range * 2;
		}
	}

	/// <summary>
	/// Reads `target` without a null check, so callers invoke it only after confirming a target
	/// exists. Any target without a TurretAI that has a turretBase clears turretBaseCollider.
	/// </summary>
	private void CheckTargetTurretBase() {
		TurretAI tbase = target.GetComponent<TurretAI>();
		if (tbase) {
			if (tbase.turretBase) {
				turretBaseCollider = tbase.turretBase.baseCollider;
			}
			else {
				turretBaseCollider = null;
			}
		}
		else {
			turretBaseCollider = null;
		}
	}


	/// <summary>
	/// Pursuit step for TO_GOTO_TARGET and GOTO_TARGET. It first validates the target, then expires
	/// revenge, then retargets at most once a second, then handles lost line of sight. Finally it
	/// picks one of four range bands: too close (back off), in range (stop and attack), chase (move
	/// to the target), or beyond that (search until patience runs out).
	/// </summary>
	private void FindAction() {
		// first try to find new closer target
		if (target == null || targetCollider == null || target.gameObject==null || targetCollider.gameObject==null || !target.gameObject.activeInHierarchy || !targetCollider.gameObject.activeInHierarchy || ((1 << targetCollider.gameObject.layer) & (weapon ? (int)weapon.affect : (attackMe | attackIfNothingElse | priorityTarget))) == 0) {
			
			target = null;
			targetCollider = null;
			turretBaseCollider = null;
			if (debugThinking) {
				Debug.Log(name + " no target");
			}
			mode = Mode.IDLE;
		}
		else {

			// Without a weapon, both ranges stay 0, so no range band but the chase applies.
			Transform eye = transform;
			float attackRange = 0f;
			float minRange = 0f;
			
			Collider col = targetCollider;
			if (weapon) {
				if (weapon.endOfBarrel) {
					eye = weapon.endOfBarrel;
				}
				attackRange = weapon.attackRange;
				minRange = weapon.minRange;
				if (weapon is MeleeAttack) {
					CheckTargetTurretBase();
					if (turretBaseCollider) {
						col = turretBaseCollider;
					}
				}
			}

			
			// Range is measured to the closest point on the bounds so that large targets count as
			// reached at their surface; the centre is used for the line-of-sight ray.
			Vector3 closest = col.ClosestPointOnBounds(eye.position);
			Vector3 center = col.bounds.center;
			
			lastTargetPosition = closest;

			Vector3 diff = closest - eye.position;
			diff.y = 0;
			enemyRange = diff.magnitude;

            // A pursuit reaches past detectionRange, so inside FindAction effectively only
            // attackRange and patience end it. The inspector value is left as it is for
            // AcquireNewTarget, DefendAction and the gizmo.
            float chaseRange = 900f;

			// Revenge expiry applies only when a melee soldier is chasing a Player.
			if (revengeTarget && revengeTarget.GetComponent<Player>() && weapon && weapon is MeleeAttack && (NetworkManager.time - lastAttackedTime) > revengeForgetTime) {
				revengeTarget = null;
				revengeCollider = null;
				threatLevel = ThreatLevel.SAFE;
			}

			// AcquireNewTarget may replace the target here, but the rest of this pass still works
			// from the col, closest and diff computed above.
			if (!revengeTarget && !commandTarget && ((NetworkManager.time - lastSeekTime) > 1)) {
				lastSeekTime = NetworkManager.time;
				if (debugThinking) {
					Debug.Log(name + ": checking for closer targets");
				}
				AcquireNewTarget();
			}
			// Only soldiers with needLineOfSight and a positive attack range test sight; when
			// blocked, they walk towards the closest point and return early.
			if (needLineOfSight && attackRange > 0f) {
				if (!HasLineOfSight(eye.position, center - eye.position, target.rigidbody, attackRange, isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore, weapon.affect)) {
					if (debugThinking) {
						Debug.Log(name + ": no los "+target+" rigid: "+target.rigidbody + " move to last known: "+closest+" eye position: "+eye.position+" range: "+attackRange + " layer: "+weapon.affect);
					}
					lastKnown = closest;
					lastSeen = NetworkManager.time;

					// The first blocked pass promotes TO_GOTO_TARGET without a path check; later
					// passes check the path, which can exclude the target and retarget.
					if (mode == Mode.TO_GOTO_TARGET) {
						mode = Mode.GOTO_TARGET;
					}
					else {
						CheckPathToTarget();
					}
					float distToTarget = (lastKnown - transform.position).magnitude;

					// The stopping distance is the smaller of a quarter of the way into the range
					// band and half the remaining distance. Example: minRange 2, attackRange 10
					// and distance 6 give min(2 + 2, 3) = 3.
					SetStoppingDistance(Mathf.Min(minRange + (attackRange - minRange) / 4f, distToTarget / 2f));

					ResumeMovement();
					MoveTo(lastKnown);

					// Close-range weapon types re-think twice as often once the target is within
					// fastTargetTrackDistance.
					if (weapon is MeleeAttack || weapon is FlamethrowerAttack || weapon is KamikazeAttack) {
						if (diff.magnitude <= fastTargetTrackDistance) {
							Think(0.5f);
						}
						else {
							Think(1);
						}
					}
					else {
						Think(1);
					}

					return;
				}
			}
			// Too close: the soldier heads for a point backOffRange from the target, back along
			// the line towards itself. Example: minRange 2 and attackRange 10 give backOffRange 6.
			// A zero-length direction falls back to transform.forward.
			if (enemyRange < minRange) {
				if (debugThinking) {
					Debug.Log(name + " back off from enemy, range: " + enemyRange + " min: " + minRange);
				}
				Vector3 awayDir = closest - transform.position;
				awayDir.y = 0;
				if (awayDir.magnitude > 0f) {
					awayDir = awayDir.normalized;
				}
				else {
					awayDir = transform.forward;
				}

				float backOffRange = minRange + (attackRange - minRange) / 2f;

				Vector3 backOffTarget = closest - backOffRange * awayDir;
				if (minRange < 2f) {
					Think(0.1f);
				}
				else {
					Think(1f);
				}
				SetStoppingDistance(0f);

				ResumeMovement();
				MoveTo(backOffTarget);
			}
			else if (enemyRange <= attackRange) {
				if (debugThinking) {
					Debug.Log(name + " IN RANGE " + target + " stop and attack");
				}
				SetAgentVelocity(Vector3.zero);
				StopMovement();
                if (siegeMode && !siegeOn) {
                    SiegeOn();
                }
				mode = Mode.TO_ATTACK_TARGET;
				lastSeen = NetworkManager.time;
			}
			else if (enemyRange < chaseRange) {
				
				if (mode == Mode.TO_GOTO_TARGET) {
					mode = Mode.GOTO_TARGET;
				}
				else {
					CheckPathToTarget();
				}
				lastKnown = closest;
				lastSeen = NetworkManager.time;

				if (debugThinking) {
					Debug.Log(name + " move towards target, in detection range: " + enemyRange + " target: "+closest);
				}
				float newStopping = minRange + (attackRange - minRange) / 2f;
				if (debugThinking) {
					Debug.Log(name+" setting stopping distance: "+newStopping);
				}
				SetStoppingDistance(newStopping);

				ResumeMovement();
				MoveTo(lastKnown);

				float nextThinkTime = 2;
				if (enemyRange <= weapon.attackRange * 2f) {
					nextThinkTime = 1f;
				}
				
				if (col.gameObject.layer == Player.playerLayer) {
					nextThinkTime = 0.5f;
				}
				Think(nextThinkTime);
			}
			else {
				if (mode == Mode.TO_GOTO_TARGET) {
					mode = Mode.GOTO_TARGET;
				}
				if ((NetworkManager.time - lastSeen) < patience) {
					if (debugThinking) {
						Debug.Log(name+" moving to last known "+lastKnown);
					}
					ResumeMovement();
					MoveTo(lastKnown);
					SetStoppingDistance(0f);
					Think(1.0f);
				}
				else {
					if (debugThinking) {
						Debug.Log(name+" lost patience "+target);
					}
					animQueue.Play("lost him");
					mode = Mode.IDLE;
				}
			}
		}
	}

	/// <summary>
	/// With a target, the soldier moves to a point 3 units short of it if it lies between half and
	/// four times detectionRange (5 to 40 for a range of 10), then goes IDLE; otherwise, and when
	/// there is no target, it wanders.
	/// </summary>
	private void DefendAction() {
		if (target) {
			Vector3 diff = target.position - transform.position;
			if (debugThinking) {
				Debug.Log(name + " defending");
			}
			if ((diff.magnitude < detectionRange * 4f) && (diff.magnitude > (detectionRange / 2f))) {
				ResumeMovement();
				MoveTo(target.position - diff.normalized * 3f);
				Think(3);
				mode = Mode.IDLE;
			}
			else {
				mode = Mode.WANDERING;
				WanderingAction();
			}
		}
		else {
			mode = Mode.WANDERING;
			WanderingAction();
		}
	}
	#region Command Stuff
	/// <summary>
	/// Stops firing, clears revenge and the stall flag, and returns to IDLE. target and
	/// commandTarget are not cleared here.
	/// </summary>
	public void ClearTarget() {
		StopAttack();
		mode = Mode.IDLE;

		revengeTarget = null;
		revengeCollider = null;
		cannotReachTarget = false;
		Think (0f);
	}
	/// <summary>
	/// The revenge fields are cleared before AttackTransform and then refilled from its result, so
	/// the command target also counts as the revenge target. This blocks FindAction's periodic
	/// retargeting and switching in IAmBeingAttackedBy. commandCollider must be read after
	/// AttackTransform has set targetCollider.
	/// </summary>
	public void CommandAttack(Transform t) {
		if (debugThinking) {
			Debug.Log(name + " Command attack: " + t);
		}
		if (t != target) {
			StopAttack();
			mode = Mode.IDLE;
		}
		Debug.Log(name+" command attack "+t);
		revengeTarget = null;
		revengeCollider = null;
		cannotReachTarget = false;

		commandTarget = t;
		AttackTransform(t);

		commandCollider = targetCollider;
		threatLevel = ThreatLevel.AGGRESSIVE;

		revengeTarget = t;
		revengeCollider = targetCollider;

		lastCommandTime = NetworkManager.time;
		
		animQueue.Play("acknowledge", 1, false);
		if (sound) {
			sound.Play("acknowledge");
		}

		Think(0f);
	}
	/// <summary>
	/// Aims at the collider's bounds centre.
	/// </summary>
	public void CommandAttack(Collider c) {
		CommandAttack(c, c.bounds.center);
	}
	/// <summary>
	/// With no collider, melee and kamikaze soldiers walk to pos, and other weapons fire once at
	/// pos if they are ready.
	/// </summary>
	public void CommandAttack(Collider c, Vector3 pos) {
		if (debugThinking) {
			Debug.Log(name + " Command attack: " + c);
		}

		if (!c) {
			if (weapon && (weapon is MeleeAttack || weapon is KamikazeAttack)) {
				GotoPosition(pos);
				animQueue.Play("acknowledge", 1, false);
				if (sound) {
					sound.Play("acknowledge");
				}
			}
			else {
				if (weapon.CanAttack()) {
					weapon.WeaponAttack(pos, null);
					if (sound) {
						sound.Play("acknowledge");
					}
				}
			}
		}
		else {
			Rigidbody rb = c.rigidbody;
			if (!rb) {
				rb = c.attachedRigidbody;
			}
			// The current attack is only stopped when the command names a different body.
			if (rb && rb.transform != target) {
				StopAttack();
				mode = Mode.IDLE;
			}
			revengeTarget = null;
			revengeCollider = null;
			cannotReachTarget = false;

			commandCollider = c;
			
			// Attack sets target from the collider; the command and revenge fields then copy that
			// result.
			Attack(c);

			threatLevel = ThreatLevel.AGGRESSIVE;
			commandTarget = target;
			revengeTarget = target;
			revengeCollider = c;

			lastCommandTime = NetworkManager.time;

			animQueue.Play("acknowledge", 1, false);
			if (sound) {
				sound.Play("acknowledge");
			}
			Think (0f);
		}
	}

	#endregion
	/// <summary>
	/// While attacking, the soldier turns towards the collider centre, stepping by Time.deltaTime *
	/// agent.angularSpeed through McTools.RotateBy. With turnWhileAttacking off, it turns only when
	/// the weapon is ready. Any other case falls through to the base turning.
	/// </summary>
	public override void TurnToTarget() {
		if (mode == Mode.ATTACK_TARGET || mode == Mode.ATTACK_OF_OPPORTUNITY) {
			if (targetCollider) {
				if (turnWhileAttacking || weapon.TimeToNextAttack() <= 0f) {
					lastTargetPosition = targetCollider.bounds.center;
					facePosition = lastTargetPosition;
					Vector3 targetDir = facePosition - transform.position;
					targetDir.y = 0;
					if (debugThinking) {
						Debug.Log("TARGET DIR: " + targetDir);
					}
					// A target almost straight above or below gives no usable horizontal
					// direction, so no turn is made; differences under 1 degree are also skipped.
					if (targetDir.magnitude > 0.01f) {
						Quaternion targetRot = Quaternion.LookRotation(targetDir);
						if (Quaternion.Angle(targetRot, transform.rotation) > 1) {
							animQueue.Play("turn");
							
							Quaternion newRot = McTools.RotateBy(transform.rotation, targetRot,
							                                     Time.deltaTime * agent.angularSpeed);
							
							// A NaN rotation is logged and discarded so that the transform keeps
							// its last valid rotation.
							if (float.IsNaN(newRot.w) || float.IsNaN(newRot.x) || float.IsNaN(newRot.y) || float.IsNaN(newRot.z)) {
								Debug.LogError(name+" had a NaN rotation vector: "+newRot+" pos: "+transform.position + " dest: "+agent.destination+" dir: "+targetDir+" delta: "+Time.deltaTime);
							}
							else {
								transform.rotation = newRot;
							}
							
						}
					}
					return;
				}
			}
		}
		base.TurnToTarget();
	}

	/// <summary>
	/// Fire step for TO_ATTACK_TARGET and ATTACK_TARGET. Leaving the range band or losing line of
	/// sight sends the soldier back to TO_GOTO_TARGET, a bad facing makes it wait 0.1, and a ready
	/// weapon fires.
	/// </summary>
	private void AttackAction() {
		// Being in attack mode resets the end-of-path stall timer used by CheckPathToTarget.
		timeAtEndOfPath = 0;
		mode = Mode.ATTACK_TARGET;

		if (target == null || targetCollider == null || !target.gameObject.activeInHierarchy || !targetCollider.gameObject.activeInHierarchy || ((1 << targetCollider.gameObject.layer) & (weapon ? (int)weapon.affect : (attackMe | attackIfNothingElse | priorityTarget))) == 0) {
			if (debugThinking) {
				Debug.Log(name + " target null");
			}
			target = null;
			turretBaseCollider = null;
			targetCollider = null;
			mode = Mode.IDLE;
			StopAttack();
			ResumeMovement();
			return;
		}
		// A dead target is dropped; targets without Stats are treated as alive.
		Stats stats = target.GetComponent<Stats>();
		if (stats != null && stats.dead) {
			if (debugThinking) {
				Debug.Log(name+" target dead "+target);
			}
			target = null;
			turretBaseCollider = null;
			StopAttack();
			mode = Mode.IDLE;
			ResumeMovement();
			return;
		}
		Transform eye = transform;
		if (weapon.endOfBarrel) {
			eye = weapon.endOfBarrel;
		}

		Collider col = targetCollider;
		if (weapon is MeleeAttack) {
			CheckTargetTurretBase();
			if (turretBaseCollider) {
				col = turretBaseCollider;
			}
		}

		// Range is taken to the closest bounds point, while aim and facing use the bounds centre.
		Vector3 closest = col.ClosestPointOnBounds(eye.position);
		Vector3 center = col.bounds.center;
			
		lastTargetPosition = center;

		Vector3 dif = closest - eye.position;
		dif.y = 0;

		Vector3 diff = center - eye.position;
		diff.y = 0;

		Quaternion targetRotation = transform.rotation;
		float angle = 0;
		// When the centre is within 0.1 horizontally, the angle stays 0 and the facing check
		// passes.
		if (diff.magnitude > 0.1f) {
			targetRotation = Quaternion.LookRotation(diff);
			angle = Quaternion.Angle(targetRotation, transform.rotation);
		}

		enemyRange = dif.magnitude;
		if (enemyRange < weapon.minRange) {
			if (debugThinking) {
				Debug.Log (name+" too close "+target);
			}
			StopAttack();
			mode = Mode.TO_GOTO_TARGET;
			ResumeMovement();
			return;
		}
		if (enemyRange > weapon.attackRange) {
			if (debugThinking) {
				Debug.Log (name+" too far "+target);
			}
			StopAttack();
			mode = Mode.TO_GOTO_TARGET;
			ResumeMovement();
			return;
		}
		// Quaternion.Angle lies between 0 and 180, so for attackAngle up to 180 this reduces to
		// angle > attackAngle. Example: attackAngle 30 and angle 45 make the soldier halt and wait
		// 0.1.
		if (angle > weapon.attackAngle && angle < 360f-weapon.attackAngle) {
			if (debugThinking) {
				Debug.Log (name+" wrong angle "+target +" angle: "+angle);
			}
			SetAgentVelocity(Vector3.zero);
			StopMovement();
			Think(0.1f);
			return;
		}
		if (needLineOfSight) {
			if (!HasLineOfSight(eye.position, center - eye.position, target.rigidbody, weapon.attackRange, isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore, weapon.affect)) {
				if (debugThinking) {
					Debug.Log(name + " no los " + target);
				}
				StopAttack();
				mode = Mode.TO_GOTO_TARGET;
				ResumeMovement();
				return;
			}
		}
		// After firing, the animation lock time goes to Think and movement stops.
		if (weapon.CanAttack()) {
			if (debugThinking) {
				Debug.Log (name+" firing at "+target);
			}
			SetAgentVelocity(Vector3.zero);
			float extraTime = weapon.GetAttackAnimationLockTime();
			weapon.WeaponAttack(center, col);

			if (NetworkManager.connected) {
				int id = 0;
				int ind = 0;
				if (col) {
					Rigidbody rb = col.rigidbody;
					if (!rb) {
						rb = col.attachedRigidbody;
					}
					if (rb) {
						Stats stat = rb.GetComponent<Stats>();
						if (stat) {
							if (stat.photonView) {
								id = stat.photonView.viewID;
								ind = stat.GetColliderIndex(col);
							}
						}
					}
				}
				photonView.RPC("RPCWeaponAttack", PhotonTargets.Others, center, id, ind, weapon.fastFireModifier);
			}
			
			if (debugThinking) {
				Debug.Log (name+" attacked, waiting "+extraTime);
			}
			Think(extraTime);
			StopMovement();
		}
		else {
			if (debugThinking) {
				Debug.Log (name+" waiting for weapon cycle");
			}
			StopMovement();
			// The wait is capped at 0.5: 1.2 seconds to the next attack gives 0.5, and 0.3 gives
			// 0.3.
			Think(Mathf.Min(0.5f, weapon.TimeToNextAttack()));
		}
	}

	/// <summary>
	/// Receivers on other clients only replay weapon effects, and do nothing without a weapon.
	/// </summary>
	[RPC]
	private void RPCWeaponAttack(Vector3 pos, int viewID, int index, float fastFire) {
		if (weapon) {
			weapon.NetworkWeaponAttack(pos, viewID, index, fastFire);
		}
	}
	[RPC]
	private void RPCWeaponMultiAttack(Vector3[] positions, int[] ids, int[] colliderIndices) {
		if (weapon) {
			weapon.NetworkWeaponMultiAttack(positions, ids, colliderIndices);
		}
	}

	/// <summary>
	/// Acts only if the weapon is mid-attack; the stop is mirrored to other clients when connected.
	/// </summary>
	private void StopAttack() {
		if (weapon && weapon.isAttacking) {
			weapon.StopAttack();
			if (NetworkManager.connected && photonView) {
				photonView.RPC("RPCStopAttack", PhotonTargets.Others);
			}
		}
	}
	[RPC]
	private void RPCStopAttack() {
		if (weapon) {
			weapon.StopAttack();
		}
	}

	/// <summary>
	/// Clears every target, command and revenge field and enters GOTO_ORDER. AIUpdate's GOTO_ORDER
	/// case walks to the point and switches to SENTRY on arrival.
	/// </summary>
	public void GotoPosition(Vector3 position) {
		if (debugThinking) {
			Debug.Log(name+" - GO TO: "+position);
		}
		gotoTarget = position;
		mode = Mode.GOTO_ORDER;
		MoveTo(gotoTarget);
		ResumeMovement();

		target = null;
		turretBaseCollider = null;
		targetCollider = null;
		revengeTarget = null;
		revengeCollider = null;
		commandTarget = null;
		commandCollider = null;
		cannotReachTarget = false;

		StopAttack();

		Think(0f);
		animQueue.Play("acknowledge", 1, false);
	}

	/// <summary>
	/// Searches from the tether if there is one, else from the soldier. The range is
	/// detectionRange, or tetherRange plus attack range when tethered (15 + 5 = 20), or 900 when
	/// untethered without useDetectionRange. A command target held by the tether's TurretAI is
	/// adopted first.
	/// </summary>
	public void AcquireNewTarget() {
		if (debugThinking) {
			Debug.Log (name+" acquire new target");
		}
		Vector3 source;
		if (tether) {
			source = tether.position;
		}
		else {
			source = transform.position;
		}
		float range = detectionRange;
		if (tethered) {
			range = tetherRange + (weapon ? weapon.attackRange : 0f);
		}
        else {
            if (!useDetectionRange) {
                range = 900;
            }
        }

		if (tethered && tether) {
			TurretAI tai = tether.GetComponent<TurretAI>();
			if (tai && tai.commandTarget) {
				if (tai.commandTarget != commandTarget) {
					CommandAttack(tai.commandTarget);
				}
			}
		}
		// A tethered command target within range of the tether is attacked before any search; if
		// AttackTransform leaves no target, the search continues.
		if (commandTarget && tethered) {
			Vector3 tv = commandTarget.transform.position - tether.position;
			tv.y = 0;
			if (tv.magnitude < range) {
				if (debugThinking) {
					Debug.Log (name+" attacking command target: "+commandTarget);
				}
				AttackTransform(commandTarget);
				if (target) {
					return;
				}
			}
		}
		Collider closestTarget = FindClosestTargetInAngle(priorityTarget, range, 0f, spotAngle, source);
		if (closestTarget) {
			Attack(closestTarget);
			if (debugThinking) {
				Debug.Log (name+" new priority target: "+closestTarget + " (" + (closestTarget.rigidbody ? closestTarget.rigidbody : closestTarget.attachedRigidbody) + ")");
			}
		}
		else {
			closestTarget = FindClosestTargetInAngle(attackMe, range, 0f, spotAngle, source);
			
			if (closestTarget) {
				Attack(closestTarget);
				if (debugThinking) {
					Debug.Log(name + " new normal target: " + closestTarget + " (" + (closestTarget.rigidbody ? closestTarget.rigidbody : closestTarget.attachedRigidbody) + ")");
				}
			}
			else {
				bool targetSeed = false;

				// Seeds are only sought while the collector is enabled and has a free socket,
				// meaning fruitStored is below the socket count.
				if (fruitCollector && fruitCollector.enabled && fruitCollector.fruitStored < fruitCollector.fruitSockets.Length) {
					// The seed search radius is tetherRange when tethered, otherwise the search
					// range above.
					Pickup closestSeed = FindClosestUnlockedSeed(tethered ? tether : transform, seed, tethered ? tetherRange : range, true, false, !isEnemy, isEnemy);
					if (closestSeed) {
						threatLevel = ThreatLevel.AGGRESSIVE;
						AttackTransform(closestSeed.transform);
						mode = Mode.TO_SEED;
						targetSeed = true;
						if (debugThinking) {
							Debug.Log(name + " going to seed " + target);
						}
					}
				}
				if (!targetSeed) {
					closestTarget = FindClosestTargetInAngle(attackIfNothingElse, range, 0f, spotAngle, source);
					if (closestTarget) {
						if (debugThinking) {
							Debug.Log (name+" new other target: "+closestTarget + " (" + (closestTarget.rigidbody ? closestTarget.rigidbody : closestTarget.attachedRigidbody) + ")");
						}
						Attack(closestTarget);
					}
					else {
						// Patrolling to a defendMe target is skipped while in SENTRY, so a sentry
						// just holds its ground.
						if (patrol && mode != Mode.SENTRY) {
							
							Collider patrolTarget = FindClosestTarget(defendMe);
							
							if (patrolTarget) {
								if (debugThinking) {
									Debug.Log (name+" going to patrol to "+patrolTarget+ " (" + (patrolTarget.rigidbody ? patrolTarget.rigidbody : patrolTarget.attachedRigidbody) + ")");
								}
								SetTarget(patrolTarget);
								mode = Mode.TO_DEFEND_TARGET;
							}
							else {
								if (debugThinking) {
									Debug.Log (name + " no targets in range");
								}
								
								// With nothing to fight, a soldier carrying any fruit goes to sell
								// it if allowed; otherwise it wanders.
								if (fruitCollector && fruitCollector.fruitStored > 0 && willSellFruit) {
									mode = Mode.SELL_FRUIT;
									threatLevel = ThreatLevel.AGGRESSIVE;
									Think(0f);
								}
								else {
									mode = Mode.WANDERING;
									WanderingAction();
								}
							}
						}
						else {
							if (debugThinking) {
								Debug.Log (name + " no targets in range");
							}

							if (fruitCollector && fruitCollector.fruitStored > 0 && willSellFruit) {
								mode = Mode.SELL_FRUIT;
								threatLevel = ThreatLevel.AGGRESSIVE;
								Think(0f);
							}
							else {
								// A non-patrolling or sentry soldier with nothing to do waits 1
								// and searches again.
								Think(1f);
							}
							
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Weapon data is written or read after the base fields, so both ends of the Photon stream keep
	/// the same order.
	/// </summary>
	public override void StatsSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		base.StatsSerializeView(stream, info);

		// specific weapons need to send their own info
		if (weapon) {
			weapon.WeaponSerializeView(stream, info);
		}
	}

	/// <summary>
	/// Runs only when the weapon is ready. The command and revenge colliders are tried first, and
	/// each one in range and in sight gets a full volley. If neither qualifies, the volley is
	/// spread over nearby attackMe targets, or attackIfNothingElse targets if there are none.
	/// </summary>
	public void FireMultiAttack() {
		if (weapon.TimeToNextAttack() <= 0f) {
			bool success = false;
			foreach (Collider col in new Collider[]{commandCollider, revengeCollider}) {
				if (col && col.attachedRigidbody) {
					Vector3 epos = transform.position;
					Vector3 center = col.bounds.center;
					Vector3 diff = center - epos;
					diff.y = 0;
					float range = diff.magnitude;
					if (range <= weapon.attackRange && range >= weapon.minRange) {
						if (needLineOfSight) {
							// Line of sight is taken from the soldier's transform, not a barrel,
							// and without the weapon's affect mask.
							if (!HasLineOfSight(epos, center - epos, col.attachedRigidbody, weapon.attackRange, isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore)) { // eye == transform.position for melee
								continue;
							}
						}
						// Shots cycle over the body's non-trigger colliders. Example: 5 shots over
						// 2 colliders hit indices 0, 1, 0, 1, 0.
						Collider[] hitcols = col.attachedRigidbody.GetComponentsInChildren<Collider>();
						List<Collider> charcols = new List<Collider>();
						for (int i = 0; i < hitcols.Length; i++) {
							if (!hitcols[i].isTrigger) {
								charcols.Add(hitcols[i]);
							}
						}

						if (charcols.Count > 0) {
							Vector3[] positions = new Vector3[weapon.shotsPerAttack];
							Collider[] shootcols = new Collider[weapon.shotsPerAttack];
							int[] ids = new int[weapon.shotsPerAttack];
							int[] inds = new int[weapon.shotsPerAttack];
							for (int i = 0; i < weapon.shotsPerAttack; i++) {
								shootcols[i] = charcols[i % charcols.Count];
								positions[i] = shootcols[i].bounds.center;
								if (NetworkManager.connected) {
									Rigidbody rb = shootcols[i].rigidbody;
									if (!rb) {
										rb = shootcols[i].attachedRigidbody;
									}
									if (rb) {
										Stats stat = rb.GetComponent<Stats>();
										if (stat && stat.photonView) {
											ids[i] = stat.photonView.viewID;
											inds[i] = stat.GetColliderIndex(shootcols[i]);
										}
									}
								}
							}
							weapon.WeaponMultiAttack(positions, shootcols);

							if (NetworkManager.connected) {
								photonView.RPC("RPCWeaponMultiAttack", PhotonTargets.Others, positions, ids, inds);
							}

							success = true;
						}
					}
				}
			}

			if (!success) {
				List<Collider> neadtargets = FindAllNearby(attackMe, weapon.attackRange);
				if (neadtargets.Count == 0) {
					neadtargets = FindAllNearby(attackIfNothingElse, weapon.attackRange);
				}
				if (neadtargets.Count > 0) {
					Vector3[] positions = new Vector3[weapon.shotsPerAttack];
					Collider[] shootcols = new Collider[weapon.shotsPerAttack];
					int[] ids = new int[weapon.shotsPerAttack];
					int[] inds = new int[weapon.shotsPerAttack];
					int uniqueShootCols = 0;

					// Targets are drawn at random without repeats, then reused in order once the
					// list runs out. Example: 5 shots over targets A and B give A and B in random
					// order, then shootcols[0], [1], [0].
					for (int i = 0; i < weapon.shotsPerAttack; i++) {
						if (neadtargets.Count > 0) {
							shootcols[i] = neadtargets[Mathf.FloorToInt(neadtargets.Count * UnityEngine.Random.value)];
							neadtargets.Remove(shootcols[i]);
							uniqueShootCols = i+1;
						}
						else {
							shootcols[i] = shootcols[i%uniqueShootCols];
						}
						positions[i] = shootcols[i].bounds.center;
						if (NetworkManager.connected) {
							Rigidbody rb = shootcols[i].rigidbody;
							if (!rb) {
								rb = shootcols[i].attachedRigidbody;
							}
							if (rb) {
								Stats stat = rb.GetComponent<Stats>();
								if (stat && stat.photonView) {
									ids[i] = stat.photonView.viewID;
									inds[i] = stat.GetColliderIndex(shootcols[i]);
								}
							}
						}
					}
					weapon.WeaponMultiAttack(positions, shootcols);

					if (NetworkManager.connected) {
						photonView.RPC("RPCWeaponMultiAttack", PhotonTargets.Others, positions, ids, inds);
					}
				}
			}




		}
	}

	/// <summary>
	/// Only the owner runs this; networked copies return at once. It clears a revenge target that
	/// has gone inactive, guards against NaN positions before and after acting, fires any
	/// multi-attack weapon whatever the mode, and then dispatches on `mode`.
	/// </summary>
	public override void AIUpdate() {
		if (!isMyNetworkObject && photonView) {
			return;
		}
		if (debugThinking) {
			Debug.Log(name + " run AI loop: " + mode);
		}

		if (revengeTarget && !revengeTarget.gameObject.activeInHierarchy) {
			revengeTarget = null;
			revengeCollider = null;
			threatLevel = ThreatLevel.SAFE;
		}
		if (revengeTarget) {
			threatLevel = ThreatLevel.AGGRESSIVE;
		}


		if (crazydebug) {
			Debug.Log (name + " aiupdate");
		}
		if (float.IsNaN(transform.position.x) || float.IsNaN(transform.position.y) || float.IsNaN(transform.position.z)) {
			Debug.LogError(name+" before update at NaN position: "+transform.position+" been around: "+(NetworkManager.time - creationTime)+" last good: "+lastGoodPos);
			if (!float.IsNaN(lastGoodPos.x) && !float.IsNaN(lastGoodPos.y) && !float.IsNaN(lastGoodPos.z)) {
				transform.position = lastGoodPos;
			}
		}
		else {
			lastGoodPos = transform.position;
		}

		if (weapon.multiAttack) {
			FireMultiAttack();
		}

		switch(mode) {
		// The update after an attack of opportunity just restores the interrupted mode.
		case Mode.ATTACK_OF_OPPORTUNITY:
			mode = lastMode;
			break;
		// The tether-stop cases play their animation, pass its length to Think, and continue with
		// RETURN_SENTRY.
		case Mode.TETHER_STOP:
			// here we're going to play the tether not in range animation, and wait for it to finish
			animQueue.Play("tethered");
			Think(animQueue.GetLength("tethered"));
			StopMovement();
			SetAgentVelocity(Vector3.zero);
			if (debugThinking) {
				Debug.Log (name+" Tethered");
			}
			mode = Mode.RETURN_SENTRY;
			break;
		case Mode.TETHER_STOP_ANGRY:
			// here we're going to play the tether not in range animation angrily, and wait for it to finish
			animQueue.Play("tethered angry");
			Think(animQueue.GetLength("tethered angry"));
			StopMovement();
			SetAgentVelocity(Vector3.zero);
			if (debugThinking) {
				Debug.Log (name+" Tethered angry");
			}
			mode = Mode.RETURN_SENTRY;
			break;
		// Once the path is computed, arrival is measured against the path end, so an unreachable
		// goal ends at the nearest reachable point. Arrival means within 1 + agent radius (1.5 for
		// radius 0.5). Beyond 2 units the threat level is AGGRESSIVE; between arrival and 2 it is
		// SAFE.
		case Mode.GOTO_ORDER:
			Vector3 goalPos = gotoTarget;
			if (!agent.pathPending) {
				goalPos = agent.pathEndPosition;
			}
			float gotoDiff = (transform.position - goalPos).magnitude;
			if (gotoDiff > 1f + agent.radius) {
				if (gotoDiff > 2f) {
					threatLevel = ThreatLevel.AGGRESSIVE;
				}
				else {
					threatLevel = ThreatLevel.SAFE;
				}
				MoveTo(gotoTarget);
				ResumeMovement();
				Think(1f);
			}
			else {
				if (debugThinking) {
					Debug.Log(name+" reached ordered point");
				}

				SetAgentVelocity(Vector3.zero);
				StopMovement();

                mode = Mode.SENTRY;
                sentryTime = NetworkManager.time;
			}
			break;

		// The soldier is home within half tetherRange; otherwise it heads for a point a quarter of
		// tetherRange from the tether on its own side. With tetherRange 20, it stops inside 10 and
		// aims 5 units out.
		case Mode.RETURN_HOME:
			if ((transform.position - tether.position).magnitude < (tetherRange / 2f)) {
				mode = Mode.IDLE;
				if (debugThinking) {
					Debug.Log(name+" returned home");
				}
				ResumeMovement();
				MoveTo(transform.position);
				Think(0.5f);
				threatLevel = ThreatLevel.SAFE;
			}
			else {
				threatLevel = ThreatLevel.AGGRESSIVE;
				ResumeMovement();
				MoveTo(tether.position + (transform.position - tether.position).normalized * tetherRange * 0.25f);
				Think(0.5f);
			}
			break;
        // Second half of the siege exit begun in ResumeMovement. siegeOn is cleared here before
        // base movement resumes, so the ResumeMovement call below reaches the base implementation
        // instead of starting another siege-off. A move order given before the siege-off is taken
        // up again.
        case Mode.SIEGE_OFF:
            mode = siegeOffMode == Mode.GOTO_ORDER ? Mode.GOTO_ORDER : Mode.IDLE;
            siegeOn = false;
            emerging = false;
            ResumeMovement();
            break;
		// The soldier counts as back once inside the full tetherRange and then enters SENTRY;
		// otherwise it aims for 0.75 of the range (15 of 20).
		case Mode.RETURN_SENTRY:
			if ((transform.position - tether.position).magnitude < tetherRange) {
				mode = Mode.SENTRY;
				sentryTime = NetworkManager.time;
				if (debugThinking) {
					Debug.Log(name+" returned home (sentry)");
				}
				MoveTo(transform.position);
				Think(0.5f);
				threatLevel = ThreatLevel.SAFE;
			}
			else {
				threatLevel = ThreatLevel.AGGRESSIVE;
				ResumeMovement();
				MoveTo(tether.position + (transform.position - tether.position).normalized * tetherRange * 0.75f);
				Think(0.5f);
			}
			break;
		// The seed run ends when the seed target is gone or the collector has filled every socket.
		case Mode.TO_SEED:
			if (target == null) {
				mode = Mode.IDLE;
			}
			else if (fruitCollector.fruitStored >= fruitCollector.fruitSockets.Length) {
				mode = Mode.IDLE;
			}
			else {
				ResumeMovement();
				SetStoppingDistance(0f);
				MoveTo(target.position);
				Think(1f);
			}
			break;

		// The sell point is fetched from Shuttle.instance on first use, and the soldier stops at
		// half its sell reach.
		case Mode.SELL_FRUIT:
			if (sellPoint == null) {
				sellPoint = Shuttle.instance.fruitCollectionPoint;
			}
			if (sellPoint == null) {
				if (debugThinking) {
					Debug.Log(name + " no sell point");
				}
				mode = Mode.IDLE;
			}
			else if (fruitCollector.fruitStored == 0) {
				if (debugThinking) {
					Debug.Log(name + " no fruit to sell");
				}
				mode = Mode.IDLE;
			}
			else {
				if (debugThinking) {
					Debug.Log(name + " moving to selling point");
				}
				
				ResumeMovement();
				SetStoppingDistance(sellPoint.fruitSellReach / 2f);
				MoveTo(sellPoint.transform.position);
				Think(0.5f);
			}
			break;
		// IDLE resets the threat level and searches each pass.
		case Mode.IDLE:
			threatLevel = ThreatLevel.SAFE;
			AcquireNewTarget();
			break;
		// A sentry keeps searching for up to 10 seconds before becoming IDLE and free to patrol.
		case Mode.SENTRY:
			if ((NetworkManager.time - sentryTime) > 10f) {
				mode = Mode.IDLE;
			}
			else {
				AcquireNewTarget();
			}
			break;
		case Mode.WANDERING:
			WanderingAction();
			break;
		case Mode.TO_GOTO_TARGET:
			FindAction();
			break;
		case Mode.GOTO_TARGET:
			FindAction();
			break;
		case Mode.TO_DEFEND_TARGET:
			threatLevel = ThreatLevel.SAFE;
			DefendAction();
			break;
		case Mode.TO_ATTACK_TARGET:
			AttackAction();
			break;
		case Mode.ATTACK_TARGET:
			AttackAction();
			break;
		}
		
		if (float.IsNaN(transform.position.x) || float.IsNaN(transform.position.y) || float.IsNaN(transform.position.z)) {
			Debug.LogError(name+" after update at NaN position: "+transform.position+" been around: "+(NetworkManager.time - creationTime)+" last good: "+lastGoodPos);
			if (!float.IsNaN(lastGoodPos.x) && !float.IsNaN(lastGoodPos.y) && !float.IsNaN(lastGoodPos.z)) {
				transform.position = lastGoodPos;
			}
		}
		else {
			lastGoodPos = transform.position;
		}
		if (crazydebug) {
			Debug.Log (name + " aiupdate end");
		}
	}

	/// <summary>
	/// Soldiers with needLineOfSight check the path with a tolerance of at most 0.1. An unreachable
	/// target is excluded (marked important if it is on the player layer), revenge is dropped, and
	/// a new target is sought. A reachable path with the agent stalled near its end for longer than
	/// attackDelay sets cannotReachTarget; walkSpeed 3 makes "stalled" mean under 0.03.
	/// </summary>
	private void CheckPathToTarget() {
		if (!agent) {
			return;
		}
		float checkDistance = agent.stoppingDistance;
		if (needLineOfSight) {
			checkDistance = Mathf.Min(0.1f, checkDistance);
		}
		cannotReachTarget = false;
		bool gotPath = CheckPathToTarget(checkDistance);
		if (!gotPath) {
			if (debugThinking) {
				Debug.Log(name+" excluding target: "+targetCollider.name+" ("+target+") can't reach");
			}
			bool important = (targetCollider.gameObject.layer == Player.playerLayer);
			ExcludeTarget(target, important);
			revengeTarget = null;
			revengeCollider = null;
			AcquireNewTarget();
			return;
		}
		else {
			if (agent.velocity.magnitude < walkSpeed/100f && agent.remainingDistance < 0.5f) {
				if (timeAtEndOfPath == 0) {
					timeAtEndOfPath = NetworkManager.time;
				}
				float timeThreshold = weapon ? weapon.attackDelay : 1f;
				if ((NetworkManager.time - timeAtEndOfPath) > timeThreshold) {
					cannotReachTarget = true;
				}
			}
		}
	}


	/// <summary>
	/// Runs the base update, then only the owner continues. It enforces the tether leash, checks
	/// destination and target paths, drops invulnerable targets, keeps attack-while-moving melee
	/// close, and pushes melee soldiers out to minimum range.
	/// </summary>
	public override void AIAlwaysUpdate() {
		if (crazydebug) {
			Debug.Log(name+" aialwaysupdate");
		}
		base.AIAlwaysUpdate();

		if (!isMyNetworkObject) {
			return;
		}
		if (tethered) {
			// A tether on the player layer still counts even while inactive. Losing the tether
			// either explodes the soldier or sends OnLoseTether, untethers it and makes it IDLE.
			if (tether == null || (!tether.gameObject.activeInHierarchy && tether.gameObject.layer != Player.playerLayer)) {
				tether = null;
                if (debugThinking) {
                    Debug.Log(name+" tethered but lost tether");
                }
				if (explodeOnLoseTether) {
					Explode(0);
				}
				else {
					SendMessage("OnLoseTether", SendMessageOptions.DontRequireReceiver);
					tethered = false;
					if (debugThinking) {
						Debug.Log(name+" lost tether");
					}
					mode = Mode.IDLE;
				}
				return;
			}
			if (mode != Mode.RETURN_HOME && mode != Mode.RETURN_SENTRY && mode != Mode.TETHER_STOP && mode != Mode.TETHER_STOP_ANGRY && mode != Mode.SELL_FRUIT && mode != Mode.ATTACK_OF_OPPORTUNITY) {
                // don't behave like a tethered creature if we have a command target in sight
                if (!commandTarget || !commandTarget.gameObject.activeInHierarchy || target != commandTarget) {
                    // don't check tether target range if we're after a command target within the tether range
                    Vector3 diff = transform.position - tether.position;
				    diff.y = 0;
				    // The leash is the full tetherRange, but half of it while IDLE or WANDERING;
				    // 20 becomes 10.
				    float leeway = tetherRange;
				    if (mode == Mode.IDLE || mode == Mode.WANDERING) {
					    leeway = tetherRange / 2f;
				    }
				    if (diff.magnitude > leeway) {
					    if (debugThinking) {
						    Debug.Log(name+" out of tether range: "+leeway + " ("+diff.magnitude+") mode: "+mode);
					    }

					    // Leaving the leash is allowed while the goto point, or a pursued or seed
					    // target, lies inside it.
					    bool retarget = false;
					    if (mode == Mode.GOTO_ORDER) {
						    Vector3 dif = gotoTarget - tether.position;
						    dif.y = 0;
						    if (dif.magnitude < leeway) {
							    retarget = true;
						    }
					    }
					    else if (target) {
						    if (mode == Mode.GOTO_TARGET || mode == Mode.TO_GOTO_TARGET || mode == Mode.TO_SEED ) {
							    Vector3 dif = target.position - tether.position;
							    dif.y = 0;
							    if (dif.magnitude < (leeway)) {
								    retarget = true;
							    }
						    }
					    }
					    if (!retarget) {
						    StopMovement();
						    SetAgentVelocity(Vector3.zero);
						    if (debugThinking) {
							    Debug.Log(name + " tether triggered, mode: " + mode + " range: " + leeway + " distance: " + diff.magnitude);
						    }
						    if (revengeTarget) {
							    revengeTarget = null;
							    revengeCollider = null;
							    threatLevel = ThreatLevel.SAFE;
						    }
						    // Calm modes walk home; otherwise the soldier plays the angry tether
						    // stop if it had a target, or the plain one if not.
						    if (mode == Mode.IDLE || mode == Mode.WANDERING || mode == Mode.SENTRY) {
							    mode = Mode.RETURN_HOME;
						    }
						    else if (target) {
							    mode = Mode.TETHER_STOP_ANGRY;
						    }
						    else {
							    mode = Mode.TETHER_STOP;
						    }
						    target = null;
						    Think(0f);
					    }
				    }
                }
			}
		}
		// The destination is only checked while movement is not stopped.
		if (!stopped) {
			CheckPathDestination();
		}

		if (mode == Mode.GOTO_TARGET) {
			CheckPathToTarget();
		}

		if (mode == Mode.ATTACK_TARGET || mode == Mode.GOTO_TARGET || mode == Mode.TO_ATTACK_TARGET || mode == Mode.TO_GOTO_TARGET || mode == Mode.ATTACK_OF_OPPORTUNITY) {
			if (target && targetCollider != null && weapon) {
				Vector3 center = targetCollider.bounds.center;
				Vector3 diff = center - transform.position;
				diff.y = 0;
				float dist = diff.magnitude;


				Stats stats = target.GetComponent<Stats>();
				// An invulnerable target is excluded while attacking, and a new one is sought.
				if (mode == Mode.ATTACK_TARGET && weapon && stats && stats.invulnerable) {
					ExcludeTarget(target);
					revengeTarget = null;
					revengeCollider = null;
					AcquireNewTarget();
				}


				if (weapon) {
					if (mode == Mode.ATTACK_TARGET || mode == Mode.ATTACK_OF_OPPORTUNITY) {
						// An attack-while-moving melee soldier re-paths to the target at most
						// every 0.2 seconds while out of reach, and halts once in reach.
						if (weapon is MeleeAttack && ((MeleeAttack)weapon).attackWhileMoving) {
							if (dist > weapon.attackRange) {
								if ((NetworkManager.time - lastDestinationSetTime) > 0.2f) {
									MoveTo(target.position);
								}
							}
							else {
								SetAgentVelocity(Vector3.zero);
								StopMovement();
							}
						}
					}
				}
                // The position is set directly: melee soldiers, or those with minRange under 1,
                // are placed at minRange from the target centre on their own side, at their own
                // height. Siege units are exempt. Example: minRange 0.8 at distance 0.5 moves the
                // soldier out to 0.8.
                if ((weapon) && (dist < weapon.minRange) && (!siegeMode)) {
					Vector3 newPos = (center - diff.normalized * weapon.minRange);

					if (weapon is MeleeAttack || weapon.minRange < 1f) { // don't back off if we're a spitter, or at a distance from it
						newPos.y = transform.position.y;
						if (float.IsNaN(newPos.x) || float.IsNaN(newPos.y) || float.IsNaN(newPos.z)) {
							Debug.LogError(name+" NaN back off : "+newPos);
						}
						else {
							transform.position = newPos;
							if (debugThinking) {
								Debug.Log(name+" back off");
							}
							SetAgentVelocity(Vector3.zero);
							StopMovement();
						}
					}
				}
			}
			else if (mode == Mode.TO_GOTO_TARGET) {
				mode = Mode.IDLE;
			}

		}
		if (crazydebug) {
			Debug.Log (name + " aialwaysupdate end");
		}
	}




	/// <summary>
	/// Hits are ignored while following an order or returning, including an attack of opportunity
	/// begun from those modes, and while a command target exists. A new attacker replaces revenge
	/// only if there is none, it is inactive, or the soldier is stalled on a different one. Example
	/// for a tethered soldier with a target: tetherRange 15, attackRange 5 and an attacker 22 from
	/// the tether give 17 &gt; 15, so the hit is ignored.
	/// </summary>
	public override void IAmBeingAttackedBy(Transform _attacker, float amount) {
		if (!_attacker) {
			return;
		}
		if (debugThinking) {
			Debug.Log(name+" attacked by :"+_attacker);
		}
		if (mode == Mode.GOTO_ORDER || mode == Mode.RETURN_HOME || mode == Mode.RETURN_SENTRY || (mode == Mode.ATTACK_OF_OPPORTUNITY && (lastMode == Mode.GOTO_ORDER || lastMode == Mode.RETURN_HOME || lastMode == Mode.RETURN_SENTRY))) {
			return;
		}
		if (!commandTarget) {
			if (!revengeTarget || !revengeTarget.gameObject.activeInHierarchy || (_attacker != revengeTarget && cannotReachTarget)) {
				if (tethered && target) {
					float targetDist = (_attacker.position - tether.position).magnitude - (weapon ? weapon.attackRange : 0f);
					if (targetDist > tetherRange) {
						return;
					}
				}
				Stats attackStats = _attacker.GetComponent<Stats>();
				if (attackStats) {
					// The first collider from the attacker's Stats becomes revengeCollider;
					// attackers with no Stats or collider are ignored.
					Collider attackCollider = attackStats.GetCollider(0);
					if (attackCollider) {
						if (debugThinking) {
							Debug.Log(name+" SETTING REVENGE TARGET TO: "+_attacker);
						}
						revengeTarget = _attacker;
						lastAttackedTime = NetworkManager.time;
						threatLevel = ThreatLevel.AGGRESSIVE;
						AttackTransform(revengeTarget);
						revengeCollider = attackCollider;
						if (sound) {
							sound.Play("found you");
						}
						animQueue.Play("alert", 1, false);
						cannotReachTarget = false;
						Think(0f);
					}
				}
			}
		}
	}
	/// <summary>
	/// Overridden with an empty body, so help requests leave this soldier's state unchanged.
	/// </summary>
	public override void HelpDefendAgainst(Transform t, float amount) {
	}

	/// <summary>
	/// A tethered soldier picks a point 0.25 to 0.5 of tetherRange around the tether (5 to 10 for
	/// 20). An untethered one picks a point within 10 units horizontally of itself. The point keeps
	/// the soldier's own height, and the method returns to IDLE.
	/// </summary>
	private void WanderingAction() {
		if (debugThinking) {
			Debug.Log (name+" wandering");
		}

		Vector3 newTarget;
		if (tethered) {
			newTarget = McTools.OnUnitCircle() * tetherRange * (0.25f + UnityEngine.Random.value * 0.25f);
			newTarget.y = 0;
			newTarget = tether.position + newTarget;
		}
		else {
			newTarget = 10 * UnityEngine.Random.insideUnitSphere;
			newTarget.y = 0;
			newTarget = transform.position + newTarget;
		}

		newTarget.y = transform.position.y;
		MoveTo(newTarget);
		Think (3);
		mode = Mode.IDLE;
	}

	public override void GUIStuff() {
		base.GUIStuff();
	}

	/// <summary>
	/// Editor-only drawing of detection range, size, target bounds, the line-of-sight check, tether
	/// range, path corners, stopping distance, move line and sell reach.
	/// </summary>
	private void OnDrawGizmosSelected() {
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, detectionRange);

		Gizmos.color = Color.black;
		Vector3 flatEye = transform.position;
		flatEye.y = 0;
		Gizmos.DrawWireSphere(flatEye, monsterSize);

		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(lastTargetPosition, 0.2f);
		if (targetCollider) {
			Gizmos.DrawWireCube(targetCollider.bounds.center, targetCollider.bounds.size);
		}
		if (turretBaseCollider) {
			Gizmos.DrawWireCube(turretBaseCollider.bounds.center, turretBaseCollider.bounds.size);
		}

		if (needLineOfSight && target && weapon) {
			Transform eye = transform;
			float attackRange = weapon.attackRange;
			if (weapon.endOfBarrel) {
				eye = weapon.endOfBarrel;
			}
			// drawingGizmos is raised only around this HasLineOfSight call so that the check is
			// made while drawing gizmos.
			drawingGizmos = true;
			HasLineOfSight(eye.position, target.position - eye.position, target.rigidbody, attackRange, isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore, weapon.affect);
			drawingGizmos = false;
		}
		if (tethered && tether != null) {
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(tether.position, tetherRange);
		}
		if (agent != null && agent.path != null) {
			Gizmos.color = Color.black;
			Vector3 lastPos = transform.position;
			for (int i = 0 ; i < agent.path.corners.Length ; i++) {
				Gizmos.DrawWireSphere(agent.path.corners[i], 0.1f);
				Gizmos.DrawLine(lastPos, agent.path.corners[i]);
				lastPos = agent.path.corners[i];
			}
			Gizmos.color = Color.magenta;
			if (agent.stoppingDistance > 0) {
				Gizmos.DrawWireSphere(transform.position, agent.stoppingDistance);
			}
		}
		Gizmos.color = Color.cyan;
		Gizmos.DrawLine(transform.position, lastMoveTarget);

		if (sellPoint) {
			Gizmos.DrawWireSphere(sellPoint.transform.position, sellPoint.fruitSellReach);
		}
	}

	/// <summary>
	/// Resets pursuit, command, revenge and timing state so that a pooled instance restarts IDLE
	/// and SAFE.
	/// </summary>
	public override void AIOnRecycling() {
		base.AIOnRecycling();
		target = null;
		targetCollider = null;
		commandTarget = null;
		commandCollider = null;
		revengeTarget = null;
		threatLevel = ThreatLevel.SAFE;
		revengeCollider = null;
		lastKnown = Vector3.zero;
		mode = Mode.IDLE;
		lastSeen = 0;
		sentryTime = 0;
		lastSeekTime =0;
		threatLevel = ThreatLevel.SAFE;
	}

    /// <summary>
    /// Marks siege and emerging, plays "siege on", passes its length to Think, and applies the
    /// doubled booster range.
    /// </summary>
    public void SiegeOn() {
        siegeOn = true;
        emerging = true;
        Debug.Log("PLAYING SIEGE ON");
        animQueue.Play("siege on");
        Think(animQueue.GetLength("siege on"));
        if (booster) {
            booster.range = siegeBoosterRange;
        }
    }
    /// <summary>
    /// While in siege, the first call plays "siege off", saves the current mode, restores the
    /// normal booster range and switches to SIEGE_OFF. Further calls during SIEGE_OFF do nothing,
    /// and the SIEGE_OFF case in AIUpdate completes the exit.
    /// </summary>
    internal override void ResumeMovement() {
        if (siegeOn) {
            if (mode != Mode.SIEGE_OFF) {
                animQueue.Play("siege off");
                siegeOffMode = mode;
                mode = Mode.SIEGE_OFF;
                if (booster) {
                    booster.range = normalBoosterRange;
                }
                Think(animQueue.GetLength("siege off"));
            }
        }
        else {
            base.ResumeMovement();
        }
    }
}
