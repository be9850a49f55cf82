/*
 * A pooled projectile flies in a straight line to an impact point, then deals area damage, shakes
 * the camera, spawns explosion effects and hides itself, returning to the pool ten seconds later.
 * SetSize must run before SetImpactPoint, because the projector offset uses size. The static
 * meteors set holds each meteor from SetImpactPoint until Explode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Meteor : Projectile {

	public Transform scaleMe;
	float moveSpeed = 10f;

	public override void Reset ()
	{
		base.Reset ();
		// Reset restores the visibility and emission that MeteorRecycle switched off, so a pooled
		// meteor can fly again.
		boom = false;
		projector.enabled = true;
		foreach (Renderer r in solidRenderers){
			if (r){
				r.gameObject.SetActive(true);
			}
		}
		
		foreach (ParticleSystem e in emitters){
			e.enableEmission = true;
		}
	}

	public ParticleScaler[] particleScalers;

	public void SetSize(float f){
		scaleMe.localScale = Vector3.one * f;
		foreach (ParticleScaler p in particleScalers){
			p.SetScale(f);
		}
		size = f;
		// Damage scales linearly with size: size 1.5 gives 45.
		damage = 30f * f;
	}

	public Projector projector;
	public GameObject explosionEffects;
	
	Vector3 move;
	Vector3 impactPoint;
	public Renderer[] solidRenderers;
	public ParticleSystem[] emitters;
	bool boom;
	internal float size = 1f;

	static internal HashSet<Meteor> meteors = new HashSet<Meteor>();

	public void SetImpactPoint(Vector3 vec){
		meteors.Add(this);
		impactPoint = vec;
		move = (impactPoint - transform.position);
		
		move = move.normalized * moveSpeed;
		
		projector.transform.position = transform.position - size * move;
		projector.transform.LookAt(vec);
	}
	
	public void Update(){
		if (boom == false){
			
			float sqrLeft = (impactPoint - transform.position).magnitude;
			
			// Explodes once the remaining distance is shorter than one frame's travel, so a step
			// never passes the target.
			if (sqrLeft < moveSpeed * Time.deltaTime){
				Explode();
			} else {
				transform.position = transform.position + (move * Time.deltaTime);
				scaleMe.LookAt(transform.position + move);
			}
		}
	}
	
	void Explode(){
		boom = true;
		AreaDamage(4 * Player.players.Count);
		CameraShakeManager.instance.DamageShake(damage * 10, transform.position);
		GameObject newGO = RecycleManager.instance.InstantiateGameObject(explosionEffects, transform.position, transform.rotation);
		// Explosion range grows by half for each extra player: three players give 1 + 2 × 0.5 = 2.
		newGO.SendMessage("SetBoostRangeMultiplier", (1 + (Player.players.Count-1) * 0.5f));
		projector.enabled = false;

		meteors.Remove(this);
		MeteorRecycle();
	}

	public void MeteorRecycle(){
		StartCoroutine(MeteorDoRecycle());
		boom = true;
		foreach (Renderer r in solidRenderers){
			if (r){
				r.gameObject.SetActive(false);
			}
		}
		
		foreach (ParticleSystem e in emitters){
			e.enableEmission = false;
		}
	}
	
	IEnumerator MeteorDoRecycle(){
		yield return new WaitForSeconds(10);
		Recycle();
	}
}
