/*
 * Drives a pooled wave shot whose strength grows with charge. Wakeup records the collider's base
 * radius, Fire scales radius and particles by power, and Update moves the wave along direction
 * until maxDistance. Each body it passes takes damage once and weakens the wave by the share of
 * strength it absorbed. A target holding over 95% of that strength, or strength falling below 0.1,
 * makes it disperse. Ground contact or the end of its range makes it disperse after an area blast.
 * The recycling and fired flags gate every handler, and Reset clears them for reuse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WaveProjectile : Projectile {

	private bool recycling = false;

	private bool fired = false;
	
	internal float baseColliderRadius;
	
	public ParticleScaler particleScaler;
	public ParticleScaler mediumParticleScaler;
	public ParticleScaler maxParticleScaler;
	
	public Light light;
	
	private SphereCollider sphereCollider;
	
	public GameObject hitEffects;
	
	public GameObject explosionEffects;
	
	public float maxDistance = 20f;
	
	internal float amplification;
	
	public Vector3 direction;
	
	private IDictionary<Stats, bool> hit;
	
	private float distance;
	
	public override void Reset(){
		base.Reset();
		recycling = false;
		fired = false;
		distance = 0f;
		light.enabled = false;
	}
	
	internal float bonus = 1f;
	
	/// <summary>
	/// hit is created fresh for each shot, so each Stats is damaged at most once per firing; power
	/// multiplies the collider radius, e.g. base 0.5 and power 3 gives 1.5.
	/// </summary>
	public void Fire(Vector3 d,float power,float b, bool max){
		hit = new Dictionary<Stats, bool>();
		fired = true;
		distance = 0f;
		amplification = power;
		bonus = b;
		particleScaler.SetScale(amplification);
		direction = d;
		sphereCollider.enabled = true;
		sphereCollider.radius = baseColliderRadius * power;
		light.enabled=max;
	}
	
	public override void Wakeup () {
		base.Wakeup ();
		distance = 0f;
		sphereCollider = collider as SphereCollider;
		sphereCollider.enabled = false;
		baseColliderRadius = sphereCollider.radius;
		light.enabled = false;
	}
	
	public void GroundTrigger(){
		if(recycling){
			return;
		}
		if(!fired){
			return;
		}
		Explode ();
	}
	
	public void OnTriggerEnter( Collider coll ) {
		if(recycling){
			return;
		}
		if(!fired){
			return;
		}
		if( coll.isTrigger ) {
			return;
		}
		
		Rigidbody body = coll.attachedRigidbody;
		if(!body)body = coll.rigidbody;
		if(!body){
			return;
		}
		if(body && owner && body.transform == owner.transform){
			//don't collide with yourself
			return;
		}
		if( body && ((1 << body.gameObject.layer) & ignore.value) != 0 ) {
			return;
		}
		if( body ) {
			int l = 1 << (body.gameObject.layer) & affect.value;
			if( l != 0) {
				Stats stats = body.GetComponent<Stats>();
				
				if( stats ) {
					if(hit.ContainsKey(stats)){
						return;
					}
					// deep is the share of the wave's strength the target absorbs: damage 10,
					// amplification 2 and bonus 1 give 20, so health 5 yields 0.25, the target
					// takes 6 (health + 1) and amplification drops to 1.5.
					float deep = (stats.health/(damage*amplification*bonus));
					
					if(stats.health < damage*amplification*bonus){
						// Only the master or the target's owner applies damage; hit effects and
						// the weakening of the wave run on every client.
						if(NetworkManager.isMaster || stats.isMyNetworkObject){
							stats.Damage( owner, stats.health + 1, coll.bounds.center, this.damageType, coll, this.transform.position);
						}
					} else {
					 	if(NetworkManager.isMaster || stats.isMyNetworkObject){
					 		stats.Damage( owner, damage*amplification*bonus, coll.bounds.center, this.damageType, coll, this.transform.position);
					 	}
					}
					RecycleManager.instance.InstantiateGameObject(hitEffects,this.transform.position,this.transform.rotation);
					if(deep > 0.95f){
						Disperse();
					} else {
						amplification = amplification*(1f - deep);
						if(amplification<0.1f){
							Disperse();
						} else {
							particleScaler.SetScale(amplification);
						}
					}
					hit[stats] = true;
				}
			}
		}
		
		
	}
	
	private void Update(){
		if(recycling){
			return;
		}
		
		if(fired){
			this.transform.position = this.transform.position + direction*Time.deltaTime;
			distance = distance + direction.magnitude*Time.deltaTime;
			if(distance > maxDistance && NetworkManager.isMaster){
				Explode ();
				return;
			}
		} else {
			return;
		}
	}
	
	private void Explode(){
		RecycleManager.instance.InstantiateGameObject(explosionEffects,this.transform.position,this.transform.rotation);
		// Overwrites the base damage with half the current shot strength before the area blast,
		// e.g. 10 × 1.5 × 1 / 2 = 7.5.
		base.damage = amplification * base.damage * bonus / 2f;
		base.AreaDamage( 2f );
		Disperse();
	}
	
	private void Disperse(){
		fired = false;
		recycling = true;
		base.collider.enabled=false;
		distance = 0f;
		particleScaler.particleSystem.enableEmission = false;
		mediumParticleScaler.particleSystem.enableEmission = false;
		maxParticleScaler.particleSystem.enableEmission = false;
		// Recycle runs 0.25 s later, and until Reset the recycling flag keeps all handlers inert.
		Invoke("Recycle", 0.25f);
	}
	
}
