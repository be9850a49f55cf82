/*
 * Base weapon behaviour that subclasses extend through virtual hooks: Awake caches sibling
 * components and calls Wakeup, and Start fills in any still missing and calls Startup. Cooldown is
 * tracked by the network time of the last attack, scaled by a speed modifier built from slow
 * effects and boost. Reload progress and the fast-fire bonus are derived from that cooldown. The
 * public attack entry points stamp that time and start the matching virtual attack coroutine,
 * whose defaults only log and yield once.
 */
using UnityEngine;
using System.Collections;

public class Weapon : MonoBehaviour {

	public LayerMask affect;

	public float minRange = 0.0f;

	public bool multiAttack;

	public Damageable.DamageType damageType;

	private float lastAttack;

	public SoundController overrideSound;
	SoundController _sound;
	/// <summary>
	/// Prefers overrideSound; otherwise it looks up a sibling SoundController on first use and
	/// caches it.
	/// </summary>
	internal SoundController sound { get {
			if(overrideSound) return overrideSound;
			if(_sound) return _sound;
			_sound = GetComponent<SoundController>();
			return _sound;
		} }

	public AnimationQueue animQueue;

	internal TurretGimbal gimbal;
	internal TurretAI turret;

	public Transform endOfBarrel;
	internal Stats stats;

	public int hitDamage = 1;
	public float attackDelay = 3f;
	public float attackRange = 1f;
	public Transform ownerTransform;

	public int shotsPerAttack = 1;
	public float attackAngle = 25f;
	public float lastHitTime = 0;

	public bool attackSpeedBoosted = true;

	public bool toggleAttack;

	internal PhotonView photonView;

	internal bool isAttacking;

	public float reloadSoundDelay = 1f;

	/// <summary>
	/// Is 1 unless a non-enemy turret has a player mounted, in which case that player's multiplier
	/// is used.
	/// </summary>
	public float specialisationDamageMultiplier{
		get
		{
			if(turret && !turret.isEnemy){
				if(turret.playerMounted){
					return turret.playerMounted.specialisationDamageMultiplier;
				} else {
					return 1f;
				}
			}
			return 1f;
		}
	}

	public float statsEffectDuration;
	public Damageable.StatsEffect statsEffectType;

	void Awake() {
		if( !animQueue ) animQueue = GetComponent<AnimationQueue>() as AnimationQueue;
		gimbal = GetComponent<TurretGimbal>();
		stats = GetComponent<Stats>();
		turret = GetComponent<TurretAI>();
		photonView = GetComponent<PhotonView>();
		Wakeup();
	}

	void Start() {
		if( !animQueue ) animQueue = GetComponent<AnimationQueue>() as AnimationQueue;
		if( !gimbal ) gimbal = GetComponent<TurretGimbal>();
		if( !stats ) stats = GetComponent<Stats>();
		if( !turret ) turret = GetComponent<TurretAI>();
		Startup();
	}

	public virtual void ChangedTarget( Collider newCollider ) {
	}

	public void ReloadSound() {
		if (turret) {
			if(turret.playerMounted){
				sound.SetPriority("reload",true);
			}else{
				sound.SetPriority("reload",false);
			}
		}
		sound.Play("reload");
	}
	
	public virtual void Startup() {
	}

	public virtual void Wakeup() {
	}

	public bool CanAttack() {
		return CanAttack( false );
	}

	public virtual bool CanAttack( bool force ) {
		return TimeToNextAttack() <= 0f;
	}

	public void UseAttack() {
		lastAttack = NetworkManager.time;
	}

	public float GetSpeedModifier(){
		// Starts at 0.5 while slowed and at 1 otherwise, or at 1 with no Stats; with
		// attackSpeedBoosted it is then multiplied by the boost, e.g. slowed with boost 2 gives 1.
		float speedModifier =  (stats ? stats.HasEffect (Damageable.StatsEffect.SLOW) ? 0.5f : 1f : 1f);

		if (attackSpeedBoosted && stats) {
			speedModifier *= stats.boostMultiplier;
		}

		return speedModifier;
	}

	public virtual float GetAttackAnimationLockTime() {
		return 0.5f;
	}

	public float GetReloadProgress() {
		// Share of the cooldown that has elapsed. With attackDelay 3 and modifier 0.5 the wait is
		// 6 s, so 2 s after an attack 4 s remain and progress is 1 − 4 × 0.5 / 3 ≈ 0.33. It is 1
		// before the first attack and exceeds 1 once the cooldown is over.
		return 1f - TimeToNextAttack() * GetSpeedModifier() / attackDelay;
	}

	public virtual float TimeToNextAttack() {
	    // A lastAttack of 0 means the weapon has never attacked, so there is no wait; otherwise
	    // the result turns negative once the scaled delay has passed.
	    return lastAttack == 0f ? 0f : ((attackDelay / this.GetSpeedModifier()) - (NetworkManager.time - lastAttack));
	}

	public virtual void WeaponTriggerHit( Transform t, Vector3 location, Collider c ) {
	}

	internal float fastFireModifier = 1f;
	public void WeaponMultiAttack(Vector3[] points, Collider[] targets){
		lastAttack = NetworkManager.time;
		fastFireModifier = 1f;
		if(this){
			StartCoroutine( DoMultiAttack(points, targets) );
		}
	}

	public void WeaponAttack( Vector3 point, Collider target, bool manual ) {
		fastFireModifier = 1f;
		if(TimeToNextAttack()>0f){
			//boost weapons fired too soon by the player
			float maxTime = attackDelay / this.GetSpeedModifier();
			// The bonus is the share of the cooldown already elapsed, so with 6 s in total and 4 s
			// left it is about 0.33; an attack after the cooldown keeps 1.
			fastFireModifier = 1f - (TimeToNextAttack()/maxTime);
		}
		lastAttack = NetworkManager.time;
		// StartCoroutine cannot run on an inactive GameObject, so the attack is skipped then,
		// while the cooldown is still stamped.
		if( this && this.gameObject.activeInHierarchy ) {
			StartCoroutine( DoAttack( point, target, manual ) );
		}
	}
	
	public void WeaponAttack( Vector3 point, Collider target ) {
		WeaponAttack( point, target, false );
	}

	public void NetworkClientWeaponAttack( Vector3 point, int viewID, int index ){
		fastFireModifier = 1f;
		if(TimeToNextAttack()>0f){
			//boost weapons fired too soon by the player
			float maxTime = attackDelay / this.GetSpeedModifier();
			fastFireModifier = 1f - (TimeToNextAttack()/maxTime);
		}
		lastAttack = NetworkManager.time;
		// Passes the computed modifier on; NetworkWeaponAttack stores it and stamps lastAttack
		// again.
		NetworkWeaponAttack( point, viewID, index, fastFireModifier );
	}

	public void NetworkWeaponAttack( Vector3 point, int viewID, int colliderIndex, float fastFire ) {
		fastFireModifier = fastFire;
		lastAttack = NetworkManager.time;
		if( this && this.gameObject.activeInHierarchy) {
			// A fast-fire value below 1 is passed on as the manual flag.
			StartCoroutine( NetworkDoAttack( point, viewID, colliderIndex, fastFire < 1f ) );
		}
	}
	
	public void NetworkWeaponMultiAttack( Vector3[] positions, int[] viewIDs, int[] colliderIndices ){
		lastAttack = NetworkManager.time;
		if( this && this.gameObject.activeInHierarchy) {
			StartCoroutine( NetworkDoMultiAttack( positions, viewIDs, colliderIndices ) );
		}
	}
	
	public virtual IEnumerator NetworkDoAttack( Vector3 point, int viewID, int colliderIndex, bool manual ) {
		Debug.Log(name + " Virtual network do attack");
		yield return null;
	}

	public virtual IEnumerator NetworkDoMultiAttack( Vector3[] positions, int[] viewIds, int[] colliderIndices){
		Debug.Log(name + " Virtual network do attack");
		yield return null;
	}

	public virtual IEnumerator DoAttack( Vector3 point, Collider target, bool manual ) {
		Debug.Log("Virtual do attack");
		yield return null;
	}

	public virtual IEnumerator DoMultiAttack(Vector3[] points, Collider[] targets){
		Debug.Log("Virtual do multi attack");
		yield return null;
	}
	
	
	public virtual void StopAttack() {
	}
	
	public virtual void AttackReleased(){
		
	}

	void OnDrawGizmosSelected() {
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere (transform.position, attackRange);
		if( minRange > 0 ) {
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireSphere (transform.position, minRange);
		}
	}

	public void OnRecycling() {
		StopAttack();
	}

	public virtual void WeaponSerializeView( PhotonStream stream, PhotonMessageInfo info ) {
	}

}
