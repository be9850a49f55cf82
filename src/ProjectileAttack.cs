/*
 * Fires physical projectiles from the barrel in timed bursts. Each attack coroutine starts the
 * wind-up sound and animation, waits windUpTime divided by the speed modifier, then calls
 * FireProjectile once per shot with projectileDelay between shots. The Network variants rebuild
 * the target collider from a PhotonView ID and a collider index through Stats, while DoAttack and
 * DoMultiAttack receive colliders directly. The shared firing flag is raised during a burst and
 * read by CanAttack, which refuses a new attack while it is set. FireProjectile copies damage,
 * boost and targeting data onto a recycled projectile and sets its launch velocity.
 */
using UnityEngine;
using System.Collections;

public class ProjectileAttack : Weapon {

	public Projectile projectilePrefab;
	public float projectileSpeed = 10f;
	public float cooldownTime = 0.1f;
	public float windUpTime = 0.5f;
	public float spreadAngle = 0f;
	public Vector3 randomStartOffset = Vector3.zero;
	public bool indirect = false;
	public float projectileDelay = 0.1f;
	public ParticleSystem muzzleFlash;
	public int muzzleFlashEmitRate = 10;
	public GameObject bulletSmokeEffect;

	/// <summary>
	/// Set while a burst is running (in DoAttack, from before the wind-up until the end-of-fire
	/// wait); CanAttack returns false while it is true.
	/// </summary>
	bool firing;

	/// <summary>
	/// Sum of the wind-up and attack clip lengths at normal speed; the speed modifier is not
	/// applied here.
	/// </summary>
	public override float GetAttackAnimationLockTime()
	{
		return animQueue.GetLength("attack") + animQueue.GetLength("startattack");
	}

	public override IEnumerator NetworkDoAttack(Vector3 pos, int viewID, int colliderIndex, bool manual)
	{
		if(!indirect) endOfBarrel.transform.LookAt(pos);
		float speedmod = GetSpeedModifier();
		float endFireTime = NetworkManager.time;
		
		if(sound)
		{
			sound.Stop();
			sound.Play("startattack");
		}

		if(animQueue)
		{
			endFireTime = NetworkManager.time + animQueue.GetLength("startattack") / speedmod;
			animQueue.Stop("startattack");
			animQueue.Play("startattack", speedmod);
		}
		
		if(windUpTime > 0)
		{
			yield return new WaitForSeconds(windUpTime / speedmod);
		}
		
		if(sound) sound.Play("attack");
		if(animQueue) {
			animQueue.Play("attack", speedmod);
			float t = NetworkManager.time + animQueue.GetLength("attack") / speedmod;
			if(t > endFireTime) endFireTime = t;
		}

		float reloadTime = NetworkManager.time + reloadSoundDelay / speedmod;

		// Burst size scales with fastFireModifier and rounds down, e.g. shotsPerAttack 3 with
		// modifier 1.5 gives FloorToInt(4.5) = 4 shots.
		int shotsFired = Mathf.FloorToInt(shotsPerAttack * fastFireModifier);
		firing = true;

		Collider c = null;
		// The target arrives as a view ID plus a collider index; c stays null when the view or its
		// Stats cannot be found, and the projectile then gets only the position.
		PhotonView view = PhotonView.Find(viewID);
		if(view)
		{
			Stats s = view.GetComponent<Stats>();
			if(s)
			{
				c = s.GetCollider(colliderIndex);
			}
		}
		// Manual shots snap the gimbal straight to the collider's bounds centre, or to pos when no
		// collider was resolved.
		if(manual && gimbal)
		{
			if(c)
			{
				gimbal.SnapTo(c.bounds.center);
			}
			else
			{
				gimbal.SnapTo(pos);
			}
		}

		for(int i = 0; i < shotsFired; i++)
		{
			FireProjectile(pos, c);

			if(i < (shotsPerAttack - 1))
			{
				yield return new WaitForSeconds(projectileDelay / speedmod);
			}
		}
		// reloadTime was fixed before the burst, so the remaining delay is the reload sound offset
		// minus the time already spent firing.
		if(sound) Invoke("ReloadSound", reloadTime - NetworkManager.time);
		firing = false;
	}

	public override IEnumerator NetworkDoMultiAttack(Vector3[] positions, int[] viewIDs, int[] colliderIndices)
	{
		float speedmod = GetSpeedModifier();
		
		if(sound)
		{
			sound.Stop();
			sound.Play("startattack");
		}
		
		if(animQueue)
		{
			animQueue.Stop("startattack");
			animQueue.Play("startattack", speedmod);
		}
		firing = true;
		
		if(animQueue)
		{
			animQueue.Play("startattack", speedmod);
		}
		
		yield return new WaitForSeconds(windUpTime / speedmod);
		
		if(animQueue)
		{
			animQueue.Play("attack", speedmod);
		}
		if(sound)
		{
			sound.Play("attack");
		}
		
		if(sound)
		{
			// Here the reload sound is scheduled before the shots, counted from the end of the
			// wind-up.
			Invoke("ReloadSound", reloadSoundDelay / speedmod);
		}
		
		// One shot per supplied position; viewIDs and colliderIndices are read at the same index,
		// so all three arrays need matching lengths.
		int shotsFired = positions.Length;
		for(int i = 0; i < shotsFired; i++)
		{
			Collider c = null;
			PhotonView view = PhotonView.Find(viewIDs[i]);
			if(view)
			{
				Stats s = view.GetComponent<Stats>();
				if(s)
				{
					c = s.GetCollider(colliderIndices[i]);
				}
			}

			FireProjectile(positions[i], c);
			
			if(i < (shotsPerAttack - 1))
			{
				yield return new WaitForSeconds(projectileDelay / speedmod);
			}
		}
		
		firing = false;
	}

	public override IEnumerator DoAttack(Vector3 pos, Collider c, bool manual)
	{
		// With a gimbal the weapon tracks the collider; without one, direct-fire weapons face pos
		// now and re-aim on each shot below.
		if(gimbal) gimbal.Target(c);
		else if(!indirect) endOfBarrel.transform.LookAt(pos);
		float speedmod = GetSpeedModifier();
		// endFireTime becomes the later of the wind-up and attack animation end times; it starts
		// at now so it stays valid without an animQueue.
		float endFireTime = NetworkManager.time;

		if(sound)
		{
			sound.Stop();
			sound.Play("startattack");
		}

		if(animQueue)
		{
			endFireTime = NetworkManager.time + animQueue.GetLength("startattack") / speedmod;
			animQueue.Stop("startattack");
			animQueue.Play("startattack", speedmod);
		}
		firing = true;

		yield return new WaitForSeconds(windUpTime / speedmod);

		if(sound) sound.Play("attack");

		if(animQueue) {
			animQueue.Play("attack", speedmod);
			float t = NetworkManager.time + animQueue.GetLength("attack") / speedmod;
			if(t > endFireTime) endFireTime = t;
		}

		float reloadTime = NetworkManager.time + reloadSoundDelay / speedmod;

		int shotsFired = Mathf.FloorToInt(shotsPerAttack * fastFireModifier);
		for(int i = 0; i < shotsFired; i++)
		{
			// Re-aiming before every shot lets a moving target be followed during the burst;
			// indirect weapons keep their barrel orientation.
			if(!gimbal && !indirect && c)
			{
				endOfBarrel.transform.LookAt(c.bounds.center);
			}
			FireProjectile(pos, c);
			if(turret && turret.playerMounted)
			{
				// A mounted player is pushed opposite the barrel direction with a force that
				// scales with hitDamage.
				turret.playerMounted.WeaponKickBack(-endOfBarrel.transform.forward * ObjectManager.instance.playerFireKickbackMultiplier * hitDamage);
			}
			if(i < (shotsPerAttack - 1))
			{
				yield return new WaitForSeconds(projectileDelay / speedmod);
			}
		}
		if(sound) Invoke("ReloadSound", reloadTime - NetworkManager.time);
		// The final wait lasts until the animations end, but no longer than cooldownTime from now:
		// animations ending 0.4 s away with cooldownTime 0.1 give a 0.1 s wait.
		float cool = NetworkManager.time + cooldownTime;
		if(cool < endFireTime) endFireTime = cool;
		if(endFireTime > NetworkManager.time) yield return new WaitForSeconds(endFireTime - NetworkManager.time);
		firing = false;
	}

	public override bool CanAttack(bool force)
	{

		// When forced, a multi-shot weapon may start early: with attackDelay 1, speed modifier 1
		// and 4 shots, it is allowed once less than 0.75 s remain.
		if(force && shotsPerAttack > 1)
		{
			float a = attackDelay / GetSpeedModifier();
			return !firing && TimeToNextAttack() < a * (1f - (1f / shotsPerAttack));
		}
		else
		{
			return !firing && TimeToNextAttack() <= 0f;
		}
	}

	/// <summary>
	/// Positions and colliders are read by shot number up to shotsPerAttack, so both arrays need at
	/// least that many entries; slots with a null collider fire nothing but still wait.
	/// </summary>
	public override IEnumerator DoMultiAttack(Vector3[] positions, Collider[] colliders)
	{
		float speedmod = GetSpeedModifier();

		if(sound)
		{
			sound.Stop();
			sound.Play("startattack");
		}

		if(animQueue) {
			animQueue.Stop("startattack");
			animQueue.Play("startattack", speedmod);
		}

		if(animQueue) {
			animQueue.Play("startattack", speedmod);
		}

		yield return new WaitForSeconds(windUpTime / speedmod);

		float reloadTime = NetworkManager.time + reloadSoundDelay / speedmod;

		if(animQueue) {
			animQueue.Play("attack", speedmod);
		}
		firing = true;

		if(sound) sound.Play("attack");

		for(int i = 0; i < shotsPerAttack; i++)
		{
			if(colliders[i])
			{
				FireProjectile(positions[i], colliders[i]);
			}

			if(i < (shotsPerAttack - 1))
			{
				yield return new WaitForSeconds(projectileDelay / speedmod);
			}
		}

		if(sound) Invoke("ReloadSound", reloadTime - NetworkManager.time);
		firing = false;
	}

	public override void AttackReleased()
	{
		if(turret) turret.Think(1f);
	}
	
	/// <summary>
	/// Overload used by every attack path; passes view ID 0 to the recycler.
	/// </summary>
	void FireProjectile(Vector3 pos, Collider c)
	{
		FireProjectile(pos, c, 0);
	}

	void FireProjectile(Vector3 pos, Collider c, int viewID)
	{
		if(muzzleFlash) muzzleFlash.Emit(muzzleFlashEmitRate);
		// The spawn point is jittered along randomStartOffset in barrel space, scaled by a random
		// factor in [-0.5, 0.5], so it can fall on either side of the barrel.
		Projectile p = RecycleManager.instance.InstantiateProjectile(projectilePrefab,
		                                                 endOfBarrel.position + (endOfBarrel.rotation * randomStartOffset * ((Random.value - 0.5f))),
		                                                 endOfBarrel.rotation, viewID);
		// Ownership falls back to this weapon's transform when ownerTransform is unset.
		p.owner = ownerTransform ? ownerTransform : transform;
		p.affect = affect;
		p.sourcePoint = endOfBarrel;
		p.targetPosition = pos;
		p.targetCollider = c;
		p.weapon = this;
		p.bliss = stats.boostAmount;
		p.damage = hitDamage;

		// Boost applies only without the attack-speed boost and for positive damage, with a
		// minimum of 1 after this step: 3 damage × 0.25 floors to 0 and is raised to 1.
		if(!attackSpeedBoosted && p.damage > 0)
		{
			p.damage = Mathf.FloorToInt(p.damage * stats.boostMultiplier);
			if(p.damage < 1) p.damage = 1;
		}

		// The specialisation multiplier is applied after boosting and also rounds down, with no
		// minimum.
		p.damage = Mathf.FloorToInt(p.damage * specialisationDamageMultiplier);

		p.boostMultiplier = stats.boostMultiplier;

		Rigidbody r = p.rigidbody;
		
		Vector3 v = endOfBarrel.forward * projectileSpeed;

				// Spread rotates the velocity by an independent random angle of 0 to spreadAngle
				// degrees about each axis.
				if(spreadAngle > 0f)
				{
		          v = Quaternion.Euler( new Vector3((Random.value * spreadAngle),
		                                        	(Random.value * spreadAngle),
		                                        	(Random.value * spreadAngle))
		              ) * v;
				}

		r.velocity = v;

		if(bulletSmokeEffect)
		{
			// Smoke is placed at the projectile's spawn position with no rotation.
			RecycleManager.instance.InstantiateGameObject(bulletSmokeEffect, p.transform.position, Quaternion.identity);
		}
	}
}
