/*
 * Resolves a shot instantly with a physics raycast from the barrel toward pos after a wind-up
 * delay. When projectilePrefab is set, a projectile is spawned at the hit point, or at full
 * attackRange along the aim line on a miss, and told to Hit there at once, so it handles damage.
 * Without a prefab, a hit on an affected rigidbody applies the stats effect and damage directly to
 * its Damageable.
 */
using UnityEngine;
using System.Collections;

public class RaycastAttack : Weapon
{
	public GameObject hitEffect;
	public Projectile projectilePrefab;
	public float windUpTime = 0.5f;
	public override IEnumerator DoAttack(Vector3 pos, Collider c, bool manual)
	{
		// Only SLOW changes speed here, halving it, so the wind-up wait doubles and the animations
		// play at half speed.
		float speedmod = stats.HasEffect(Damageable.StatsEffect.SLOW) ? 0.5f : 1f;
		animQueue.Play("startfire", speedmod);
		yield return new WaitForSeconds(windUpTime / speedmod);
		animQueue.Play("fire", speedmod);
		
		Vector3 zap = pos - endOfBarrel.position;
		// Mask of every layer except this object's own, so colliders sharing the weapon's layer
		// are ignored.
		LayerMask layers = (LayerMask)~(1 << gameObject.layer);
		RaycastHit hit;
		// Ray length is attackRange; zap only supplies the direction.
		if(Physics.Raycast(endOfBarrel.position, zap, out hit, attackRange, layers))
		{
			if(hitEffect)
			{
				RecycleManager.instance.InstantiateGameObject(hitEffect, hit.point, endOfBarrel.rotation);
			}
			
			Rigidbody r = hit.collider.attachedRigidbody;
			if(projectilePrefab != null)
			{ // optionally spawn a bullet from where the ray point was
				GameObject bulletObj = RecycleManager.instance.InstantiateGameObject(projectilePrefab.gameObject, hit.point, endOfBarrel.rotation);
				Projectile bullet = bulletObj.GetComponent<Projectile>();

				bullet.owner = ownerTransform ? ownerTransform : transform;
				bullet.affect = affect;
				// Here the specialisation multiplier is applied before boosting.
				bullet.damage = hitDamage * specialisationDamageMultiplier;

				if(!attackSpeedBoosted && bullet.damage > 0)
				{
					bullet.damage = Mathf.FloorToInt(bullet.damage * stats.boostMultiplier);
					if(bullet.damage < 1) bullet.damage = 1;
				}

				bullet.sourcePoint = endOfBarrel;
				bullet.bliss = stats.boostAmount;
				bullet.targetPosition = pos;
				bullet.targetCollider = c;
				bullet.weapon = this;
				bullet.boostMultiplier = stats.boostMultiplier;
				bullet.Hit(hit.point, r != null ? r.transform : null);
			}
			else if(r != null && (((1 << r.gameObject.layer) & affect.value)>0))
			{
				// Direct damage needs a rigidbody on a layer inside affect; the Damageable is
				// looked up on the rigidbody's object, not on the collider.
				var damageable = r.GetComponent<Damageable>();
				if(damageable != null)
				{
					// Recorded whenever a Damageable is found, even if neither damage nor an
					// effect follows.
					lastHitTime = NetworkManager.time;

					int damage = hitDamage;

					if(!attackSpeedBoosted && damage > 0)
					{
						damage = Mathf.FloorToInt(damage * stats.boostMultiplier);
						if(damage < 1) damage = 1;
					}
					
					// The stats effect does not depend on damage, so a zero-damage weapon can
					// still apply it.
					if(statsEffectDuration > 0)
					{
						damageable.ApplyStatsEffect(statsEffectType, ownerTransform ? ownerTransform : transform, statsEffectDuration);
					}
					
					if(damage > 0)
					{
						damageable.Damage(ownerTransform ? ownerTransform : transform, damage, hit.point, damageType, hit.collider, transform.position);
					}
				}
			}
		}
		else if(projectilePrefab != null)
		{ // maybe a bullet did not hit, but should still go flying?
			// On a miss the bullet is placed at the end of full range along the aim direction.
			Vector3 hitPoint = endOfBarrel.position + zap.normalized * attackRange;
			Debug.Log("hit point: " + hitPoint);
			GameObject bulletObj = RecycleManager.instance.InstantiateGameObject(projectilePrefab.gameObject, hitPoint, endOfBarrel.rotation);
			Projectile bullet = bulletObj.GetComponent<Projectile>();
			bullet.owner = ownerTransform ? ownerTransform : transform;
			bullet.affect = affect;
			bullet.bliss = stats.boostAmount;
			bullet.sourcePoint = endOfBarrel;
			bullet.damage = hitDamage;

			if(!attackSpeedBoosted && bullet.damage > 0)
			{
				bullet.damage = Mathf.FloorToInt(bullet.damage * stats.boostMultiplier);
				if(bullet.damage < 1) bullet.damage = 1;
			}

			bullet.boostMultiplier = stats.boostMultiplier;
			bullet.targetPosition = pos;
			bullet.targetCollider = c;
			bullet.weapon = this;
			// Hit is triggered at the range end with no hit transform.
			bullet.Hit(hitPoint, null);
		}
	}
}
