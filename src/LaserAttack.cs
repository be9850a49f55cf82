/*
 * Drives a continuous beam weapon. While the weapon is firing, FixedUpdate raycasts from
 * endOfBarrel on each physics step. LateUpdate then uses that stored hit to decide whether the
 * beam is "hot", meaning it rests on a rigidbody whose layer is in the affect mask, and updates
 * the beam width, colours, sounds, line ends and effects to match. On the master it also applies
 * damage on a fixed interval. Fire(bool) is the single on/off switch: DoAttack and NetworkDoAttack
 * turn it on, and StopAttack turns it off. Damage is multiplied by constantFireBonus, which grows
 * while a Damageable stays recorded as lastDamaged and resets when the beam stops or moves to
 * another Damageable.
 */
using UnityEngine;
using System.Collections;

public class LaserAttack : Weapon
{
	/// <summary>
	/// Used both as the interval between damage ticks and as a factor on each tick. For example,
	/// with hitDamage 10 and no other modifiers, each tick deals 10 * 0.5 = 5, every 0.5 s, which
	/// comes to 10 per second.
	/// </summary>
	[Comment("damages every N by damage * N")]
	public float damageEveryNSeconds = 0.5f;

	public bool scaleStartEffects = true;
	public float activeLineWidth = 0.1f;
	public float inactiveLineWidth = 0.01f;

	public Transform [] laserBeamLineStart;
	
	public LineRenderer [] laserBeamLines;
	public LineRenderer [] laserBeamBlissedLines;
	public Transform lens;
	
	/// <summary>
	/// Starts at 1 and rises by constantFireBuildup (0.3) per second while lastDamaged is set,
	/// capped at maxConstantBonus, so reaching 8 takes about (8 - 1) / 0.3 ≈ 23 s.
	/// </summary>
	float constantFireBonus = 1f;
	float constantFireBuildup = 0.30f;
	float maxConstantBonus = 8f;
	/// <summary>
	/// Network time at which the next damage tick is allowed; the pulse window in LateUpdate is
	/// also measured against it.
	/// </summary>
	float timerDamage = 0f;
	
	float fastFirePulseSpeed = 0.1f;

	AudioSource source;
	/// <summary>
	/// Created in Wakeup so the one-shot power-up clip can play while source waits, scheduled, to
	/// start the looped beam clip.
	/// </summary>
	AudioSource powerUpSource;

	public GameObject [] beamStartEffects;
	public GameObject [] beamEndEffects;
	public ParticleSystem [] beamMissEffects;
	public ParticleSystem [] beamTracer;
	bool firing = false;

	[Comment("Sound priority for laser noises.")]
	public int soundPriority = 128;
	
	public AudioClip laserBoostedHitSound;
	public AudioClip laserBoostedMissSound;
	public AudioClip laserBoostedPowerDownSound;
	public AudioClip laserBoostedPowerUpSound;

	public AudioClip laserHitSound;
	public AudioClip laserMissSound;
	public AudioClip laserPowerDownSound;
	public AudioClip laserPowerUpSound;

	public float laserMissVolume = 0.1f;
	public float laserHitVolume = 1f;
	public float laserPowerDownVolume = 1f;

	AudioClip current;
	/// <summary>
	/// Set by Fire when switching from off to on, and cleared by the next UpdateLaserSound, which
	/// then plays the power-up sequence.
	/// </summary>
	bool playPowerUpSound = false;

	public float windUpTime = 0f;

	public AnimationCurve laserScaleCurve;
	public AnimationCurve laserAlphaCurve;

	public Color startColour = Color.white;
	public Color endColour = Color.red;
	public Color blissStartColour = new Color(1f, 1f, 1f, 0.47f);
	public Color blissEndColour = new Color(1f, 1f, 1f, 0.6f);

	public float laserAnimationSpeed = 1f;

	public bool oldLaserHot = true;
	public float pulseDuration = 0.15f;
	public bool burnDecals = true;
	/// <summary>
	/// Starts true so that the StopAttack call in Wakeup gets past the same-state check in Fire and
	/// actually hides the beam.
	/// </summary>
	bool fire = true;
	bool manualFire = false;
	
	float timerSameTarget = 0f;
	/// <summary>
	/// Damage only lands when the raycast target matches the one seen on the previous pass; the
	/// first frame on a new target only records it.
	/// </summary>
	Rigidbody oldTarget = null;

	public LayerMask notSelf;
	
	public LaserAttack()
	{
	}
	
	/// <summary>
	/// Copies the main AudioSource's settings so both sources sound alike; an AudioSource must
	/// already be on the GameObject. The curves from ObjectManager replace any values set in the
	/// inspector.
	/// </summary>
	public override void Wakeup()
	{
		base.Wakeup();
		source = GetComponent<AudioSource>();
		powerUpSource = gameObject.AddComponent<AudioSource>();
		powerUpSource.dopplerLevel = source.dopplerLevel;
		powerUpSource.volume = source.volume;
		powerUpSource.minDistance = source.minDistance;
		powerUpSource.maxDistance = source.maxDistance;
		powerUpSource.pitch = source.pitch;
		powerUpSource.rolloffMode = source.rolloffMode;
		powerUpSource.pan = source.pan;
		powerUpSource.panLevel = source.panLevel;
		powerUpSource.spread = source.spread;
		
		laserScaleCurve = ObjectManager.instance.laserScaleCurve;
		laserAlphaCurve = ObjectManager.instance.laserAlphaCurve;
		
		StopAttack();
	}
	
	/// <summary>
	/// A forced attack is accepted early, once less than 90% of the speed-adjusted delay remains.
	/// For example, with attackDelay 1 and speed modifier 1, it is accepted when TimeToNextAttack
	/// &lt; 0.9; otherwise the base rule decides.
	/// </summary>
	public override bool CanAttack(bool force)
	{
		if(force)
		{
			float atkDelay = attackDelay / GetSpeedModifier();
			if(this.TimeToNextAttack() < atkDelay * (1f - fastFirePulseSpeed))
			{
				return true;
			}
		}
		
		return base.CanAttack(force);
	}
	
	public void ToggleImpact(bool b)
	{
	}
	
	public void ToggleFluff(bool b)
	{
	}
	
	/// <summary>
	/// The effect arrays are indexed in step with laserBeamLines and must be at least as long. The
	/// blissed line shows only when the boost sign matches negativeBoost: a negative boost with the
	/// flag set, or a positive boost without it.
	/// </summary>
	public void ToggleLaserActive(bool b)
	{
		for(int i = 0; i < laserBeamLines.Length; i++)
		{
			if(laserBeamLines[i])
				laserBeamLines[i].enabled = b;
			
			beamStartEffects[i].SetActive(b);
			beamEndEffects[i].SetActive(b);
			if(!b)
			{
				beamMissEffects[i].enableEmission = false;
			}
			
			if(laserBeamBlissedLines[i])
				laserBeamBlissedLines[i].enabled = b && (
					(stats && ((stats.boostAmount < 0 && stats.negativeBoost) || (stats.boostAmount > 0 && !stats.negativeBoost))
				)
			);
		}
	}

	public void UpdateLaserSound(bool isHot)
	{
		bool switchedClip = false;
		bool isPowerUp = false;
		
		// The power-down or power-up branch, taken when the weapon is off or a power-up is
		// pending.
		if(!fire || playPowerUpSound)
		{
			if(playPowerUpSound)
			{
				playPowerUpSound = false;
			}
			source.loop = false;
			// The power-down clip plays once and restarts only if it has stopped or the clip
			// changed, so repeated calls while off do not restart it.
			if(!fire)
			{
				if(stats.boostAmount > 0)
				{
					if(source.clip != laserBoostedPowerDownSound)
					{
						source.clip = laserBoostedPowerDownSound;
						switchedClip = true;
					}
				}
				else
				{
					if(source.clip != laserPowerDownSound)
					{
						source.clip = laserPowerDownSound;
						switchedClip = true;
					}
				}
				
				if(!source.isPlaying || switchedClip)
				{
					// The priority value is halved for a player-mounted turret, for example from
					// 128 to 64, and a lower value means a higher priority in Unity.
					source.priority = Mathf.CeilToInt((float)soundPriority * ((turret && turret.playerMounted) ? 0.5f : 1f));
					source.Play();
					// Power down.
				}
			}
			else
			{
				if(stats.boostAmount > 0)
				{
					if(powerUpSource.clip != laserBoostedPowerUpSound)
					{
						powerUpSource.clip = laserBoostedPowerUpSound;
					}
					isPowerUp = true;
					
					powerUpSource.loop = false;
					powerUpSource.priority = Mathf.CeilToInt((float)soundPriority * ((turret && turret.playerMounted) ? 0.5f : 1f));
					powerUpSource.Play();
					
					source.clip = laserBoostedHitSound;
					source.Stop();
					source.loop = true;
					source.priority = Mathf.CeilToInt((float)soundPriority * ((turret && turret.playerMounted) ? 0.5f : 1f));
					// The loop is started on the DSP clock once the power-up ends; for example, a
					// 0.8 s clip at pitch 2 starts the loop 0.4 s later.
					source.PlayScheduled(AudioSettings.dspTime + (powerUpSource.clip.length / powerUpSource.pitch));
				}
				else
				{
					if(powerUpSource.clip != laserPowerUpSound)
					{
						powerUpSource.clip = laserPowerUpSound;
					}
					isPowerUp = true;
					
					powerUpSource.loop = false;
					powerUpSource.priority = Mathf.CeilToInt((float)soundPriority * ((turret && turret.playerMounted) ? 0.5f : 1f));
					powerUpSource.Play();
					
					source.clip = laserHitSound;
					source.Stop();
					source.loop = true;
					source.priority = Mathf.CeilToInt((float)soundPriority * ((turret && turret.playerMounted) ? 0.5f : 1f));
					source.PlayScheduled(AudioSettings.dspTime + (powerUpSource.clip.length / powerUpSource.pitch));
				}
			}
		}
		else
		{
			// Returning here stops the hit or miss clip from replacing source's scheduled loop
			// before the power-up clip has finished.
			if(powerUpSource.isPlaying)
			{
				return;
			}
			source.loop = true;
			if(isHot)
			{
				if(stats.boostAmount > 0)
				{
					if(source.clip != laserBoostedHitSound)
					{
						source.clip = laserBoostedHitSound;
						switchedClip = true;
					}
				}
				else
				{
					if(source.clip != laserHitSound)
					{
						source.clip = laserHitSound;
						switchedClip = true;
					}
				}
			}
			else
			{
				if(stats.boostAmount > 0)
				{
					if(source.clip != laserBoostedMissSound)
					{
						source.clip = laserBoostedMissSound;
						switchedClip = true;
					}
				}
				else
				{
					if(source.clip != laserMissSound)
					{
						source.clip = laserMissSound;
						switchedClip = true;
					}
				}
			}
			
			if(!source.isPlaying || switchedClip)
			{
				source.priority = Mathf.CeilToInt((float)soundPriority * ((turret && turret.playerMounted) ? 0.5f : 1f));
				source.Play();
			}
		}
	}
	
	public bool IsFiring()
	{
		return firing;
	}
	
	/// <summary>
	/// The base width factor is 2, or 5 when boosted, scaled by laserScaleCurve at activeTime. For
	/// example, boosted with a curve value of 1 gives 5 * 0.1 = 0.5 when active and 0.05 when
	/// inactive. A flash-off frame or wind-up forces the width to 0, which hides the lines and
	/// effects.
	/// </summary>
	public void UpdateLaserWidth(bool isActive, bool boosted)
	{
		float t = 2f;
		if(boosted)
		{
			t = 5f;
		}

		t *= laserScaleCurve.Evaluate(activeTime);
		float fadeIn = laserAlphaCurve.Evaluate(activeTime);

		// The alpha values fade in with laserAlphaCurve; the colours are applied even when the
		// lines end up hidden.
		Color startColour = new Color(this.startColour.r, this.startColour.g, this.startColour.b, this.startColour.a * fadeIn);
		Color endColour = new Color(this.endColour.r, this.endColour.g, this.endColour.b, this.endColour.a * fadeIn);
		Color blissStartColour = new Color(this.blissStartColour.r, this.blissStartColour.g, this.blissStartColour.b, this.blissStartColour.a * fadeIn);
		Color blissEndColour = new Color(this.blissEndColour.r, this.blissEndColour.g, this.blissEndColour.b, this.blissEndColour.a * fadeIn);

		if(flashPulse && !flashPulseOn)
		{
			t = 0f;
		}

		if(windingUp)
		{
			t = 0f;
		}

		float w = t * (isActive ? activeLineWidth : inactiveLineWidth);
		for(int i = 0; i < laserBeamLines.Length; i++)
		{
			if(laserBeamLines[i])
				laserBeamLines[i].SetColors(startColour, endColour);
			
			if(laserBeamBlissedLines[i])
				laserBeamBlissedLines[i].SetColors(blissStartColour, blissEndColour);
			
			if(w > 0f)
			{
				if(laserBeamLines[i])
				{
					laserBeamLines[i].SetWidth(w, w);
					laserBeamLines[i].enabled = true;
				}
				
				if(laserBeamBlissedLines[i])
				{
					laserBeamBlissedLines[i].SetWidth(w * 1.2f, w * 1.2f);
					laserBeamBlissedLines[i].enabled = stats && ((stats.boostAmount < 0 && stats.negativeBoost) || (stats.boostAmount > 0 && !stats.negativeBoost));
				}
					
				if(beamStartEffects[i])
					beamStartEffects[i].SetActive(true);
				if(beamEndEffects[i])
					beamEndEffects[i].SetActive(true);
			}
			else
			{
				if(laserBeamBlissedLines[i])
				{
					laserBeamBlissedLines[i].enabled = false;
				}
				if(laserBeamLines[i])
				{
					laserBeamLines[i].enabled = false;
				}
				if(beamStartEffects[i])
					beamStartEffects[i].SetActive(false);
				if(beamEndEffects[i])
					beamEndEffects[i].SetActive(false);
				if(beamMissEffects[i])
					beamMissEffects[i].enableEmission = false;
			}
		}
	}
	
	/// <summary>
	/// Iterates over laserBeamLineStart and skips an index whose start transform, start effect or
	/// end effect is missing.
	/// </summary>
	public void UpdateLaserPosition(bool hit, Vector3 target, Vector3 normal)
	{
		for(int i = 0; i < laserBeamLineStart.Length; i++)
		{
			if(!laserBeamLineStart[i])
				continue;
			if(!beamStartEffects[i])
				continue;
			if(!beamEndEffects[i])
				continue;
			
			if(scaleStartEffects)
			{
				beamStartEffects[i].transform.position = laserBeamLineStart[i].position;
				// For example, hot, with bonus 1, hitDamage 10 and boost 1: 1.5 * 1.5 * 10 * 0.5 *
				// 0.3 = 3.375.
				beamStartEffects[i].transform.localScale = ((isHot ? 1.5f : 0.2f) * 1.5f * constantFireBonus * hitDamage * damageEveryNSeconds * (stats ? stats.boostMultiplier : 1f)) * 0.3f * Vector3.one;
				
				if(Camera.main)
				{
					Quaternion rot = Quaternion.LookRotation(Camera.main.transform.position - laserBeamLineStart[i].position);
					beamStartEffects[i].transform.rotation = rot;
				}
			}
			
			if(windingUp)
			{
				beamMissEffects[i].enableEmission = false;
				beamEndEffects[i].SetActive(false);
			}
			else if(hit)
			{
				beamMissEffects[i].enableEmission = false;
				beamEndEffects[i].transform.position = target;
				// A zero vector is skipped because LookRotation needs a non-zero direction.
				// LateUpdate passes the direction to the camera here, while Fire passes the
				// surface normal.
				if(normal.magnitude > 0f)
				{
					beamEndEffects[i].transform.rotation = Quaternion.LookRotation(normal);
				}
				// Divided by the number of beam starts, so several beams together give roughly one
				// combined impact size.
				beamEndEffects[i].transform.localScale = ((isHot ? 1f : 0.2f) * 1f * constantFireBonus * hitDamage * damageEveryNSeconds * 1.5f * (stats ? stats.boostMultiplier : 1f)) * 0.3f * Vector3.one / (float)laserBeamLineStart.Length;
			}
			else
			{
				beamEndEffects[i].SetActive(false);
				
				beamMissEffects[i].transform.position = target;
				beamMissEffects[i].enableEmission = true;
			}
			
			if(laserBeamLines[i])
				laserBeamLines[i].SetPosition(0, laserBeamLineStart[i].position);
			if(laserBeamLines[i])
				laserBeamLines[i].SetPosition(1, target);
			
			if(laserBeamBlissedLines[i])
				laserBeamBlissedLines[i].SetPosition(0, laserBeamLineStart[i].position);
			if(laserBeamBlissedLines[i])
				laserBeamBlissedLines[i].SetPosition(1, target);
		}
	}
	
	public void AnimateLaser()
	{
	}
	
	/// <summary>
	/// pos and c are not used; the target comes from the raycast along the barrel.
	/// </summary>
	public override IEnumerator DoAttack(Vector3 pos, Collider c, bool manual)
	{
		firing = true;

		manualFire = manual;
		Fire(true);
		yield return null;
	}

	public override IEnumerator NetworkDoAttack(Vector3 point, int viewID, int col, bool manual)
	{
		firing = true;

		manualFire = manual;
		Fire(true);
		
		// A manual shot snaps the gimbal to the given point so this copy aims where the sender
		// aimed.
		if(manual && gimbal)
		{
			gimbal.SnapTo(point);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Fire(false) has already started the power-down clip when the state changed. The call below
	/// then restarts it only if it has stopped, and still plays it if Fire returned early.
	/// </summary>
	public override void StopAttack()
	{
		bool oldFiring = firing;
		
		firing = false;
		manualFire = false;
		
		Fire(false);
		
		if(oldFiring)
		{
			UpdateLaserSound(false);
		}
	}

	bool isHot = false;

	RaycastHit lastHit;
	bool bRaycast = false;

	public bool pulse = false;
	Damageable lastDamaged;

	float lastHot = 0f;
	float timerPulse = 0f;

	bool windingUp = false;

	public GameObject damageEffect;

	/// <summary>
	/// LateUpdate reads bRaycast and lastHit from here, so it sees the most recent physics-step
	/// result. See-through layers are masked out.
	/// </summary>
	void FixedUpdate()
	{
		if(fire)
		{
			Transform trans = endOfBarrel.transform;
			bRaycast = Physics.Raycast(trans.position, trans.forward, out lastHit, attackRange, notSelf.value & ~ObjectManager.instance.seeThroughMask.value);
		}
	}

	void LateUpdate()
	{
		if(fire)
		{
			// Automatic fire stops once the gimbal's look target is beyond attackRange; manual
			// fire is exempt.
			if(!manualFire && gimbal && (gimbal.lookTarget - endOfBarrel.position).magnitude > attackRange)
			{
				StopAttack();
			}
		}

		if(fire && Level.instance.Ended())
		{
			StopAttack();
		}

		if(lens)
		{
			Vector3 l = lens.transform.localPosition;
			float targetPos = isHot ? 2.4f : 1.7f;
			// The lens slides 0.1 units per frame toward 2.4 when hot or 1.7 otherwise.
			lens.transform.localPosition = Vector3.MoveTowards(l, new Vector3(0f, 0f, targetPos), 0.1f);
		}
		
		// Wind-up lasts while activeTime is below windUpTime; a near-zero windUpTime disables it.
		if(activeTime < windUpTime && windUpTime > 0.0001f)
		{
			windingUp = true;
		}
		else
		{
			windingUp = false;
		}

		if(fire)
		{
			activeTime += Time.deltaTime;

			if(lastDamaged)
			{
				constantFireBonus += Time.deltaTime * constantFireBuildup;
				constantFireBonus = Mathf.Min(constantFireBonus, maxConstantBonus);
			}
			else
			{
				constantFireBonus = 1f;
			}

			// The multiplier is signed by negativeBoost: 1.5 without the flag counts as boosted,
			// but with the flag it becomes -1.5 and does not.
			bool boosted = stats && stats.boostMultiplier * (stats.negativeBoost ? -1 : 1) > 1f;
			
			if(flashPulse)
			{
				// Flips every frame, so UpdateLaserWidth alternates between full width and zero.
				flashPulseOn = !flashPulseOn;
			}

			if(!isHot)
			{
				bool p = false;
				// After losing the target, the beam keeps its active width for pulseDuration
				// seconds after the last hot frame.
				if(lastHot != 0f && NetworkManager.time - lastHot < pulseDuration)
				{
					p = true;
				}

				UpdateLaserWidth(p, boosted);
			}
			else
			{
				lastHot = NetworkManager.time;
				UpdateLaserWidth(true, boosted);
			}

			CameraShakeManager.instance.ChargeShake(hitDamage * constantFireBonus * (boosted ? 2 : 1), false, transform.position);

			UpdateLaserSound(isHot);
			AnimateLaser();
			
			if(Camera.main)
			{
				// On a miss, the end point is full range straight along the barrel.
				UpdateLaserPosition(bRaycast, bRaycast ? lastHit.point : endOfBarrel.transform.position + attackRange * endOfBarrel.transform.forward, bRaycast ? Camera.main.transform.position - lastHit.point : Vector3.zero);
			}
		}
		
		if(fire && !windingUp)
		{
			for(int i = 0; i < beamTracer.Length; i++)
			{
				if(beamTracer[i])
					beamTracer[i].enableEmission = true;
			}
		}
		else
		{
			for(int i = 0; i < beamTracer.Length; i++)
			{
				if(beamTracer[i])
					beamTracer[i].enableEmission = false;
			}
		}

		// Hotness is re-evaluated only after wind-up, so during wind-up isHot keeps its previous
		// value.
		if(!windingUp)
		{
			Rigidbody target = null;

			if(!bRaycast)
			{
				isHot = false;
			}
			else
			{
				if(lastHit.collider)
				{
					target = lastHit.collider.attachedRigidbody;
					// Hot requires a rigidbody whose layer bit is set in affect; for example,
					// layer 8 needs bit value 256.
					if(target == null || ((1 << target.gameObject.layer) & affect.value) == 0)
					{
						isHot = false;
					}
					else
					{
						isHot = true;
					}
				}
				else
				{
					isHot = false;
				}
			}

			if(lastHit.transform && !isHot && firing && burnDecals)
			{
				// Burn decals mark surfaces that are not hot, offset 0.05 along the normal, with a
				// size of 20 times activeLineWidth.
				IndicatorManager.instance.AddBurnDecal(lastHit.transform, lastHit.point + lastHit.normal * 0.05f, Quaternion.LookRotation(lastHit.normal), activeLineWidth * 20f);
			}

			if(isHot && firing)
			{
				// Automatic pulsed fire goes cold between ticks. For example, with a tick at t=10,
				// pulseDuration 0.15 and a delay of 0.5, the beam is cold from 10.15 to 10.35.
				if(!manualFire && pulse && NetworkManager.time > timerPulse && NetworkManager.time < timerDamage - pulseDuration)
				{
					isHot = false;
				}
				else
				{
					isHot = true;
				}
				
				// Fire(true) does nothing while the beam is already on.
				Fire(true);
				ToggleImpact(true);

				float delay = damageEveryNSeconds;
				int d = hitDamage;
				// Scaled damage is floored but kept at least 1 when hitDamage is positive; for
				// example, 3 * 0.3 = 0.9 floors to 0 and is raised to 1.
				if(d > 0)
				{
					d = Mathf.FloorToInt((float)hitDamage * stats.boostMultiplier * specialisationDamageMultiplier);
					if(d < 1)
					{
						d = 1;
					}
				}
				
				if(oldTarget == target)
				{
					// A manual shot bypasses the timer once; manualFire is cleared below.
					if(NetworkManager.time > timerDamage || manualFire)
					{
						float statsEffectDurationTemp = statsEffectDuration;
						
						float damageTemp = d;
						if(manualFire)
						{
							damageTemp *= fastFireModifier;
							statsEffectDurationTemp *= fastFireModifier;
							manualFire = false;
						}
						
						// Only the master applies effects and damage, but every copy advances the
						// timers below.
						if(NetworkManager.isMaster)
						{
							Damageable damageable = target.GetComponent<Damageable>();
							if(damageable != null)
							{
								// Moving to a different Damageable restarts the build-up.
								if(damageable != lastDamaged)
								{
									constantFireBonus = 1f;
								}
								lastDamaged = damageable;

								damageTemp *= constantFireBonus;

								lastHitTime = NetworkManager.time;
								
								if(statsEffectDurationTemp > 0f)
								{
									damageable.ApplyStatsEffect(statsEffectType, ownerTransform ? ownerTransform : transform, statsEffectDurationTemp);
								}
								
								if(damageTemp > 0f)
								{
									// Final damage is d, times fastFireModifier for a manual shot,
									// times the bonus, times the interval. For example, 10 * 2 *
									// 0.5 = 10.
									damageTemp *= damageEveryNSeconds;
									damageable.Damage(ownerTransform ? ownerTransform : transform, damageTemp, lastHit.point, damageType, lastHit.collider, transform.position);
								}
							}
							else
							{
								constantFireBonus = 1f;
							}
						}

						timerPulse = NetworkManager.time + pulseDuration;
						timerDamage = NetworkManager.time + delay;
					}
				}
				else
				{
					oldTarget = target;
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing if the requested state is already set or there is no endOfBarrel. It raycasts
	/// immediately so the first frame's visuals and sound do not wait for FixedUpdate.
	/// </summary>
	private void Fire(bool f)
	{
		if(f == fire)
		{
			return;
		}

		if(!endOfBarrel)
		{
			return;
		}
		Transform trans = endOfBarrel.transform;
		
		int mask = notSelf.value;
		if(ObjectManager.instance)
		{
			mask &= ~ObjectManager.instance.seeThroughMask.value;
		}

		bRaycast = Physics.Raycast(trans.position, trans.forward, out lastHit, attackRange, mask);
		
		if(!fire)
		{
			playPowerUpSound = true;
		}
		
		fire = f;
		isAttacking = f;
		
		// Cleared so the first frame after switching is drawn at inactive width until LateUpdate
		// re-evaluates the hit.
		isHot = false;

		bool boosted = stats && stats.boostMultiplier * (stats.negativeBoost ? -1 : 1) > 1f;

		UpdateLaserWidth(isHot, boosted);
		UpdateLaserSound(isHot);
		UpdateLaserPosition(
			bRaycast, 
			bRaycast ? lastHit.point : endOfBarrel.transform.position + attackRange * endOfBarrel.transform.forward,
			bRaycast ? lastHit.normal : Vector3.zero
		);
		ToggleLaserActive(f);
		ToggleImpact(f);
		ToggleFluff(f);

		// Switching off resets wind-up, the bonus build-up and the damage target.
		if(!fire)
		{
			activeTime = 0f;
			constantFireBonus = 1f;
			lastDamaged = null;
		}

		if(!f)
		{
			oldTarget = null;
		}
	}

	/// <summary>
	/// Restarting activeTime also restarts the wind-up and the width and alpha curves for the new
	/// target.
	/// </summary>
	public override void ChangedTarget(Collider newCollider)
	{
		base.ChangedTarget(newCollider);

		activeTime = 0f;
		constantFireBonus = 1f;
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawRay(endOfBarrel.transform.position,endOfBarrel.transform.forward*10);
	}

	/// <summary>
	/// Seconds since firing began; LateUpdate advances it only while fire is on.
	/// </summary>
	float activeTime = 0f;
	bool flashPulseOn = false;
	public bool flashPulse = false;

	Transform lastTarget;

	void SwitchToHot(bool b)
	{
		isHot = b;
		if(b != oldLaserHot)
		{
			oldLaserHot = b;
		}
	}
}
