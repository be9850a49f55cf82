using UnityEngine;
using System.Collections;

public class WaveAttack : Weapon
{
	public WaveProjectile projectilePrefab;		// the bullet for this weapon
	public Transform bulletMount;				// they gimbal rotates this
	public float maxAmp = 4f;					// the max amplification the attack can have 
	// ...however the attack can be configured to only reach x amplification before firing automatically, such as when AI controlled
	[CommentAttribute("damage multiplier reached before firing when AI controlled")]
	public float defaultAmp = 1f;
	// does the amp need to build up or is it instant?
	[CommentAttribute("amount of amp per second")]
	public float ampSpeed = 0.5f;

	// the extra damage applied when we're at max amp
	[CommentAttribute("Additional damage multiplier when at max amp")]
	public float damageMultiplierAtMaxAmp = 1.1f;

	// the current amount of amplification charged
	private bool buildup = false;
	private float amp = 0f;
	private bool chargeSound = false;

	// set this to true to fire the bullet this frame
	private bool fireNextFrame = false;
	private bool fireThisFrame = false;

	// set to true if we are at the max amp value - special sound / fx triggered
	private bool atMaxAmp = false;

	private float fireSpeed = 5f;

	private float endFireTime = 0f;

	private WaveProjectile bullet;
	private float baseVolume = 1f;

	// return the length of the animation
	public override float GetAttackAnimationLockTime()
	{
		// The lock time equals the length of the fire animation.
		return animQueue.GetLength("fire");
	}

	// called when enabled
	public override void Wakeup()
	{
		base.Wakeup();

		// Keeps the configured volume so the fire sound's scaled volume never compounds across
		// shots.
		baseVolume = sound.source.volume;
	}

	// network attack happens here
	public override IEnumerator NetworkDoAttack(Vector3 pos, int viewID, int index, bool manual)
	{
		Collider col = null;
		PhotonView view = PhotonView.Find(viewID);
		if(view)
		{
			Stats stats = view.GetComponent<Stats>();
			if(stats)
			{
				col = stats.GetCollider(index);
			}
		}

		// if a manual fire, snap fire first
		if(manual && gimbal)
		{
			if(col)
			{
				gimbal.SnapTo(col.bounds.center);
			}
			else
			{
				gimbal.SnapTo(pos);
			}
		}

		yield return StartCoroutine(DoAttack(pos, col, manual));
	}

	// instantiate the bullet
	private void CreateBullet()
	{
		bullet = RecycleManager.instance.InstantiateProjectile(projectilePrefab, bulletMount.position, bulletMount.rotation, 0) as WaveProjectile;
		bullet.owner = ownerTransform ? ownerTransform : transform;
		bullet.affect = affect;
		bullet.sourcePoint = endOfBarrel;
		bullet.weapon = this;
		bullet.damage = hitDamage * specialisationDamageMultiplier;
		bullet.amplification = 0.05f;	// initial size
		bullet.transform.parent = bulletMount;
		bullet.particleScaler.system.enableEmission = true;
		bullet.particleScaler.SetScale(0.25f);
		bullet.mediumParticleScaler.particleSystem.enableEmission = false;
		bullet.maxParticleScaler.particleSystem.enableEmission = false;
	}

	public override IEnumerator DoAttack(Vector3 pos, Collider c, bool manual)
	{
		if(gimbal)
		{
			gimbal.Target(c);
		}
		else
		{
			endOfBarrel.transform.LookAt(pos);
		}
		
		if(!buildup)
		{
			CreateBullet();
			// The charge animation plays at a speed that makes it last as long as charging to
			// maxAmp takes. For example, maxAmp 4, ampSpeed 0.5 and boost 1 gives 8 seconds.
			animQueue.Play("charge", animQueue.GetLength("charge")/(maxAmp/(turret.boostMultiplier * ampSpeed)));
			buildup = true;
			atMaxAmp = false;
			amp = 0.05f;

			bullet.targetPosition = pos;
			bullet.targetCollider = c;
		}
		else
		{
			bullet.targetPosition = pos;
			bullet.targetCollider = c;
		}

		yield return null;
	}
	
	public void LateUpdate()
	{
		// do fire here so we can charge last minute
		
		if(fireNextFrame)
		{
			fireNextFrame = false;
			fireThisFrame = true;
		}
		else if(fireThisFrame)
		{
			fireThisFrame = false;
			Fire();
		}
		else if(buildup)
		{
			float mul = turret.boostMultiplier;
			amp += Time.deltaTime * ampSpeed * mul;
			
			// The charge sound starts once, after amp passes 0.1, and replaces the quieter
			// recharge sound.
			if(amp > 0.1f && !chargeSound)
			{
				chargeSound = true;
				if(sound)
				{
					// cut off recharge sound (which is quieter)
					sound.Stop();
					sound.source.volume = baseVolume;
					sound.Play("charge");
				}
			}
			
			// unless we're doing final charge up... and we clicked to manually fire, then
			// if we have a player mounted, we use the player's targetting info, otherwise, an AI will use its own
			if(amp > defaultAmp)
			{
				if(!turret.playerDirectControl)
				{
					// Auto-fire at defaultAmp happens only for the local mounted player who is not
					// attacking ground, or on the master for an unmounted, non-networked turret.
					// Player direct control keeps charging up to maxAmp.
					if((turret.playerMounted == Player.me && !Interaction.instance.attackGround) ||
					   (!turret.playerMounted && NetworkManager.isMaster && !turret.networkPlayerControlled))
					{
						fireThisFrame = true;
						return;
					}
				}
			}
			
			if(amp >= maxAmp)
			{
				atMaxAmp = true;
				animQueue.Play("maintain");
				amp = maxAmp;
				bullet.maxParticleScaler.particleSystem.enableEmission = true;
				bullet.maxParticleScaler.SetScale(amp);
				bullet.light.enabled = true;
			}
			
			// camerashake is per frame so needs no network
			CameraShakeManager.instance.ChargeShake(amp * hitDamage * (atMaxAmp ? damageMultiplierAtMaxAmp : 1f), false, transform.position);

			bullet.amplification = amp;			// make it grow
			// the minimum size of the bullet is the amp... it can't get smaller
			bullet.particleScaler.system.enableEmission = true;
			bullet.particleScaler.SetScale(Mathf.Max(0.25f, amp));
			// The medium particle layer appears once amp reaches about 1.
			if(amp > 0.99f) 
			{
				bullet.mediumParticleScaler.particleSystem.enableEmission = true;
				bullet.mediumParticleScaler.SetScale(amp);
			}
		}
	}

	// called by AI / user input to stop firing immediately
	public override void StopAttack()
	{
		if(buildup)
		{
			// If nothing is charging, there is no bullet to fire, so this does nothing.
			fireNextFrame = true;
		}
	}

	// called by AI / user input to fire
	// this is explicitly a second function because we don't want attack held to be the same as attack buttonup received by AttackReleased
	public override void AttackReleased()
	{
		if(buildup)
		{
			fireNextFrame = true;
			if(turret)
			{
				turret.Think(2f);
			}
		}
	}

	// do the actual firing while buildup is complete
	[RPC]
	void RPCFire(Vector3 dir, float a)
	{
		// need to create because LateUpdate doesn't do it on non-owner machines
		if(!bullet || !bullet.gameObject.activeInHierarchy)
		{
			CreateBullet();
		}

		amp = a;
		if(amp > 0.99f) 
		{
			bullet.mediumParticleScaler.particleSystem.enableEmission = true;
			bullet.mediumParticleScaler.SetScale(amp);
		}

		float damageMultiplier = 1f;
		// Max amp is detected by comparing values, since atMaxAmp is only set on the charging
		// machine.
		if(Mathf.Approximately(amp, maxAmp))
		{
			damageMultiplier = damageMultiplierAtMaxAmp;
			bullet.maxParticleScaler.particleSystem.enableEmission = true;
			bullet.maxParticleScaler.SetScale(amp);
		}

		buildup = false;
		chargeSound = false;
		bullet.transform.parent = null;
		bullet.transform.localScale = Vector3.one;
		
		if(sound)
		{
			sound.Stop ();
			// The volume scales with charge against defaultAmp, clamped to 25–100%. For example,
			// amp 0.5 and defaultAmp 1 gives half the base volume.
			sound.source.volume = baseVolume * Mathf.Clamp(amp / defaultAmp, 0.25f, 1f);
			sound.Play ("fire");
		}
		
		// lock out firing until the animation is complete... 
		if(animQueue)
		{
			endFireTime = NetworkManager.time + animQueue.GetLength("fire");
			animQueue.Play("fire");
		}
		
		CameraShakeManager.instance.ChargeShake(amp * hitDamage * damageMultiplier, true, transform.position);
		bullet.Fire(dir, amp, damageMultiplier, (amp >= maxAmp));
		
		amp = 0;
	}

	// fire regardless of AI/player control
	private void Fire()
	{
		// network sync
		if(NetworkManager.connected)
		{
			// The RPC carries the velocity and amp from before they are reset below, so remote
			// shots match the local one.
			photonView.RPC("RPCFire", PhotonTargets.Others, endOfBarrel.forward * fireSpeed, amp);
		}

		buildup = false;
		chargeSound = false;
		
		bullet.amplification = amp;
		bullet.particleScaler.particleSystem.enableEmission = true;
		bullet.particleScaler.SetScale(Mathf.Max(0.25f, amp));
		bullet.transform.parent = null;
		bullet.transform.localScale = Vector3.one;

		if(sound)
		{
			sound.Stop ();
			sound.source.volume = baseVolume * Mathf.Clamp(amp / defaultAmp, 0.25f, 1f);
			sound.Play ("fire");
		}

		// lock out firing until the animation is complete... 
		if(animQueue)
		{
			endFireTime = NetworkManager.time + animQueue.GetLength("fire");
			animQueue.Play("fire");
		}

		float damageMultiplier = 1f;
		if(atMaxAmp)
		{
			damageMultiplier = damageMultiplierAtMaxAmp;
		}
		
		CameraShakeManager.instance.ChargeShake(amp * hitDamage * damageMultiplier, true, transform.position);
		atMaxAmp = false;
		// Velocity is barrel forward times fireSpeed, so 5 units per second.
		bullet.Fire(endOfBarrel.forward * fireSpeed, amp, damageMultiplier, (amp >= maxAmp));
		
		amp = 0;
		
		// handle kickback
		if(turret && turret.playerMounted)
		{
			// Recoil pushes the mounted player opposite the barrel, scaled by hitDamage.
			turret.playerMounted.WeaponKickBack(-endOfBarrel.transform.forward * ObjectManager.instance.playerFireKickbackMultiplier * hitDamage);
		}
	}

	public override bool CanAttack(bool force)
	{
		if(!buildup || force)
		{
			// After firing, a normal attack must wait 1 second and a forced attack 0.05 seconds. A
			// forced attack may also begin while already charging.
			if(NetworkManager.time - endFireTime > (force ? 0.05f : 1f))
			{
				return true;
			}
		}
		return false;
	}
}
