/*
 * Runs melee attacks by enabling trigger colliders for timed windows; hits reported through
 * WeaponTriggerHit deal damage. DoAttack plays sound and animation and waits delayBeforeLethal. It
 * then runs each configured stage with its own triggers, damage, active time and pause, or else
 * opens the single trigger set for the rest of the animation. hitTargets holds what the current
 * window has struck, so each transform is damaged at most once per window. StopAttack and
 * OnDestroy close the triggers of the current stage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MeleeAttack : Weapon {
	[System.Serializable]
	public class MeleeAttackStage {
		public string name;

		public Collider[] weaponTriggers;

		public float stageActiveTime;
		public int damage;
		public float stageWaitTime;
	}

	public Collider[] weaponTriggers;

	[Comment("if it's empty then the default attack name is attack")]
	public string attackSoundName = string.Empty;

	public GameObject slamEffect;

	public Transform slamLocation;

	public bool attackWhileMoving;

	internal AI ai;
	public float slamEffectTime;

	public float delayBeforeLethal = 0.5f;

	public MeleeAttackStage[] multiStageAttacks;

	/// <summary>
	/// Index of the running stage, used by StopAttack and OnDestroy to choose which triggers to
	/// disable.
	/// </summary>
	private int currentMultiStage = 0;

	public GameObject meleeDamageHitEffect;

	/// <summary>
	/// Transforms already damaged in the current window; recreated at each attack start and after
	/// each stage.
	/// </summary>
	private HashSet<Transform> hitTargets;
	internal bool interruptAttackChain = false;

	/// <summary>
	/// Makes every configured collider a disabled trigger and points its WeaponTrigger at this
	/// weapon, so hits reach WeaponTriggerHit only while DoAttack enables them.
	/// </summary>
	public override void Startup () {
		base.Startup();
		if(weaponTriggers == null) {
			weaponTriggers = new Collider[0];
		}
		for(int i = 0; i < weaponTriggers.Length; i++) {
			if(!weaponTriggers[i]) {
				Debug.LogError(name + " weapon trigger: " + i + " is missing");
			}
			weaponTriggers[i].enabled = false;
			weaponTriggers[i].isTrigger = true;
			WeaponTrigger t = weaponTriggers[i].GetComponent<WeaponTrigger>();
			if(t) {
				t.weapon = this;
			} else {
				Debug.LogError("missing weapon trigger, add a trigger collider with a WeaponTrigger script");
			}
		}
		if(multiStageAttacks == null) {
			multiStageAttacks = new MeleeAttackStage[0];
		}
		for(int i = 0; i < multiStageAttacks.Length; i++) {
			for(int j = 0; j < multiStageAttacks[i].weaponTriggers.Length; j++) {
				multiStageAttacks[i].weaponTriggers[j].enabled = false;
				multiStageAttacks[i].weaponTriggers[j].isTrigger = true;
				WeaponTrigger t = multiStageAttacks[i].weaponTriggers[j].GetComponent<WeaponTrigger>();
				t.weapon = this;
			}
		}
		hitTargets = new HashSet<Transform>();
		ai = GetComponent<AI>();
	}

	public override float GetAttackAnimationLockTime () {
		return animQueue.GetLength("attack") / GetSpeedModifier();
	}

	public override void StopAttack () {
		base.StopAttack();
		if(sound) {
			sound.Stop(string.IsNullOrEmpty(attackSoundName) ? "attack" : attackSoundName);
		}
		animQueue.Stop("attack");
		isAttacking = false;
		// Only the current stage's triggers can be on; the others are turned off at the end of
		// their stages.
		if(multiStageAttacks.Length > 0) {
			for(int i = 0; i < multiStageAttacks[currentMultiStage].weaponTriggers.Length; i++) {
				multiStageAttacks[currentMultiStage].weaponTriggers[i].enabled = false;
			}
		} else {
			for(int i = 0; i < weaponTriggers.Length; i++) {
				if(weaponTriggers[i]) {
					weaponTriggers[i].enabled = false;
				}
			}
		}
		// A destroyed Unity object compares false here, so coroutines are stopped only on a live
		// component.
		if(this) {
			StopAllCoroutines();
		}
	}

	/// <summary>
	/// Ignores hits while the owner is dead, outside an active window or on layers outside affect.
	/// A turret base and its turret count as one target. The hit effect plays on every client, but
	/// only the owner of a Stats target, or the master for other Damageables, applies damage.
	/// </summary>
	public override void WeaponTriggerHit(Transform t, Vector3 location, Collider c) {
		if(stats && stats.dead) {
			return;
		}

		if(isAttacking && ((1 << t.gameObject.layer) & affect) != 0) {
			if(hitTargets.Contains(t)) {
				return;
			}
			hitTargets.Add(t);
			TurretBase turret = t.GetComponent<TurretBase>();
			if(turret != null) {
				if(turret.turret) {
					if(hitTargets.Contains(turret.turret.transform)) {
						return;
					}
					hitTargets.Add(turret.turret.transform);
				}
			}

			Damageable d = t.GetComponent<Damageable>();
			if(d != null) {
				if(meleeDamageHitEffect) {
					RecycleManager.instance.InstantiateGameObject(meleeDamageHitEffect, c.bounds.center, Quaternion.identity);
				}
				if(d is Stats) {
					if(!(d as Stats).isMyNetworkObject) {
						return;
					}
				} else if(!NetworkManager.isMaster) {
					return;
				}
				lastHitTime = NetworkManager.time;
				if(statsEffectDuration > 0f) {
					d.ApplyStatsEffect(statsEffectType, ownerTransform ? ownerTransform : transform, statsEffectDuration);
				}
				int hit = hitDamage;
				// Without the attack-speed boost, positive damage is scaled and floored with a
				// minimum of 1, e.g. 10 at 1.25 becomes 12.
				if(!attackSpeedBoosted && hit > 0) {
					hit = Mathf.FloorToInt(hit * stats.boostMultiplier);
					if(hit < 1) {
						hit = 1;
					}
				}
				if(hit > 0) {
					d.Damage(ownerTransform ? ownerTransform : transform, hit * specialisationDamageMultiplier, location, damageType, c, transform.position);
				}
			}
		}
	}

	public void PlaySlam () {
		RecycleManager.instance.InstantiateGameObject(slamEffect, slamLocation.position, slamLocation.rotation);
	}

	/// <summary>
	/// Looks up the target collider from the view ID and index, leaving it null if either is
	/// unknown, then runs the local attack.
	/// </summary>
	public override IEnumerator NetworkDoAttack (Vector3 pos, int viewID, int index, bool manual) {
		Collider c = null;
		PhotonView view = PhotonView.Find(viewID);
		if(view) {
			Stats s = view.GetComponent<Stats>();
			if(s) {
				c = s.GetCollider(index);
			}
		}

		yield return StartCoroutine(DoAttack(pos, c, manual));
	}

	public override IEnumerator DoAttack (Vector3 pos, Collider c, bool manual) {
		hitTargets = new HashSet<Transform>();
		float speedmod = GetSpeedModifier();
		if(sound) {
			sound.Play(attackSoundName == string.Empty ? "attack" : attackSoundName, speedmod);
		}
		animQueue.Play("attack", speedmod, true, false);
		if(slamEffect && slamLocation) {
			Invoke("PlaySlam", slamEffectTime / speedmod);
		}

		// haveTarget is set only when the collider's body has Stats, which lets an AI stop a
		// staged attack after a stage in which the target died.
		bool haveTarget = false;

		Rigidbody r = null;
		Stats targetStats = null;
		if(c) {
			r = c.rigidbody;
			if(!r) {
				r = c.attachedRigidbody;
			}
			if(r) {
				targetStats = r.GetComponent<Stats>();
				if(targetStats) {
					haveTarget = true;
				}
			}
		}

		interruptAttackChain = false;
		yield return new WaitForSeconds(delayBeforeLethal / speedmod);
		if(multiStageAttacks != null && multiStageAttacks.Length > 0) {
			for(int stage = 0; stage < multiStageAttacks.Length; stage++) {
				currentMultiStage = stage;
				// hitDamage takes the stage's damage and keeps it after the attack ends.
				for(int i = 0; i < multiStageAttacks[stage].weaponTriggers.Length; i++) {
					multiStageAttacks[stage].weaponTriggers[i].enabled = true;
					hitDamage = multiStageAttacks[stage].damage;
				}
				isAttacking = true;
				float animTime = multiStageAttacks[stage].stageActiveTime / speedmod;
				yield return new WaitForSeconds(animTime);

				for(int i = 0; i < multiStageAttacks[stage].weaponTriggers.Length; i++) {
					multiStageAttacks[stage].weaponTriggers[i].enabled = false;
				}
				isAttacking = false;

				hitTargets = new HashSet<Transform>();

				//This needs to go at the end and not at the end of the attackstage just incase it launches a new attack and makes the AI look stupid having the attack animation pop on and off during multistage attacks.
				if(haveTarget) {
					if(ai) {
						if(targetStats == null || targetStats.dead) {
							ai.Think(0.1f);
							StopAttack();
							break;
						}
					}
				}

				animTime = multiStageAttacks[stage].stageWaitTime / speedmod;
				yield return new WaitForSeconds(animTime);
			}
		} else {
			for(int i = 0; i < weaponTriggers.Length; i++) {
				if(weaponTriggers[i]) {
					weaponTriggers[i].enabled = true;
				}
			}
			isAttacking = true;
			// Triggers stay open for the rest of the clip after the lethal delay, e.g. a 1.2 s
			// clip with a 0.5 s delay at speed 1 leaves them on 0.7 s.
			float animTime = animQueue.GetLength("attack") / speedmod;
			yield return new WaitForSeconds(animTime - (delayBeforeLethal / speedmod));

			isAttacking = false;

			for(int i = 0; i < weaponTriggers.Length; i++) {
				if(weaponTriggers[i]) {
					weaponTriggers[i].enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Stops any running attack and closes its triggers so none reports hits after the weapon is
	/// gone.
	/// </summary>
	void OnDestroy () {
		StopAllCoroutines();
		if(multiStageAttacks != null && multiStageAttacks.Length > 0) {
			for(int i = 0; i < multiStageAttacks[currentMultiStage].weaponTriggers.Length; i++) {
				if(multiStageAttacks[currentMultiStage].weaponTriggers[i]) {
					multiStageAttacks[currentMultiStage].weaponTriggers[i].enabled = false;
				}
			}
		} else {
			for(int i = 0; i < weaponTriggers.Length; i++) {
				if(weaponTriggers[i]) {
					weaponTriggers[i].enabled = false;
				}
			}
		}
		isAttacking = false;
	}

	/// <summary>
	/// Draws trigger spheres while a window is open, and always draws the attack range.
	/// </summary>
	void OnDrawGizmosSelected () {
		if(isAttacking) {
			Gizmos.color = Color.red;
			for(int i = 0; i < weaponTriggers.Length; i++) {
				Gizmos.DrawWireSphere(weaponTriggers[i].transform.position, weaponTriggers[i].bounds.size.y / 2f);
			}
		}
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, attackRange);
	}
}
