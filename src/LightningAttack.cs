/*
 * Fires chained lightning and sends it to other clients. An attack picks a source point, raycasts
 * toward the aim point, and builds one strike position per shot. It also builds a flat collider
 * array: each shot's direct target followed by up to the chain prefab's leap count of spark
 * targets. The targets go to other clients over Photon, then a coroutine winds up nearby
 * amplifiers, spawns one chain projectile per shot and later ends the amplifier effects. Remote
 * clients rebuild the same arrays from view IDs and collider indices and run the same coroutine.
 * Glow scale tracks the cooldown, or the amplifier count during wind-up, and LateUpdate maps it
 * onto the charging and charged effect objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LightningAttack : Weapon {
	/// <summary>
	/// Holds one position per shot and a collider array laid out in blocks of maxLeaps+1 per shot:
	/// slot 0 of each block is the shot's direct target, the rest are its leaps.
	/// </summary>
	public class LightningTargets {
		public Vector3[] positions;
		public Collider[] colliders;
	}

	public GameObject hitEffect;
	public Projectile projectilePrefab;

	public float windUpTime = 0.5f;
	public float lingerTime = 0.5f;

	public bool canBeAmplified = false;

	public GameObject chargingSystem;
	public GameObject chargedSystem;

	public Transform[] sourcePoints;

	public LayerMask amplifierMask;

	/// <summary>
	/// glowScale is the charge level read by LateUpdate; while freezeGlowScale is set, Update lerps
	/// it from startGlowScale to targetGlowScale over the one second after glowChangeTime.
	/// </summary>
	private float glowScale = 1f;
	private float targetGlowScale = 1f;
	private float startGlowScale = 1f;

	private bool freezeGlowScale = false;
	private float glowChangeTime;

	/// <summary>
	/// Most recently spawned chain; it is ended before a new attack runs while zapping is still
	/// set.
	/// </summary>
	private ChainBomb lastZap;

	internal bool zapping = false;

	public override void Wakeup () {
		base.Wakeup();
		if(chargingSystem) {
			chargingSystem.SetActive(false);
		}
		if(chargedSystem) {
			chargedSystem.SetActive(false);
		}
	}

	/// <summary>
	/// Finds colliders on amplifierMask within 10 units and handles each rigidbody once; a body
	/// holding a Player contributes its current turret's amplifier. An amplifier on this weapon's
	/// own transform is skipped. Only amplifiers whose amplifyRange exceeds their distance to this
	/// weapon are expanded through GetAmplifier from the barrel end, or this transform. Returns an
	/// empty list when canBeAmplified is false.
	/// </summary>
	List<Amplifier> GetAmplifiers () {
		List<Amplifier> amps = new List<Amplifier>();
		if(canBeAmplified) {
			Collider[] amplifierColliders = Physics.OverlapSphere(transform.position, 10f, amplifierMask);
			// bodySet stops a body with several colliders being processed twice; amplifierSet
			// merges amplifiers returned by different sources.
			HashSet<Amplifier> amplifierSet = new HashSet<Amplifier>();
			HashSet<Rigidbody> bodySet = new HashSet<Rigidbody>();
			for(int i = 0; i < amplifierColliders.Length; i++) {
				Collider c = amplifierColliders[i];
				Rigidbody r = c.attachedRigidbody;
				if(!r) {
					r = c.rigidbody;
				}
				if(r && !bodySet.Contains(r)) {
					bodySet.Add(r);
					Player p = r.GetComponent<Player>();
					Amplifier a;
					if(p) {
						a = p.currentTurret ? p.currentTurret.GetComponent<Amplifier>() : null;
					} else {
						a = r.GetComponent<Amplifier>();
					}
					if(a && a.transform == transform) {
						continue;
					}
					if(a) {
						if(a.amplifyRange > (a.transform.position - transform.position).magnitude) {
							List<Amplifier> aSet = a.GetAmplifier(endOfBarrel ? endOfBarrel : transform);
							for(int n = 0; n < aSet.Count; n++) {
								amplifierSet.Add(aSet[n]);
							}
						}
					}
				}
			}
			amps = new List<Amplifier>(amplifierSet);
		}
		return amps;
	}

	/// <summary>
	/// Forced attacks pass once less than 80% of the speed-scaled delay remains, e.g. attackDelay 2
	/// at modifier 1 gives d = 2, so under 1.6 s left; unforced attacks need the full cooldown and
	/// zapping to be clear.
	/// </summary>
	public override bool CanAttack (bool force) {
		if(force) {
			float d = attackDelay / GetSpeedModifier();
			return TimeToNextAttack() < d*0.8f;
		} else {
			return !zapping && TimeToNextAttack() <= 0f;
		}
	}

	public void Update () {
		if(!freezeGlowScale) {
			// Charge fraction, e.g. attackDelay 2 with 0.5 s left gives (2 - 0.5) / 2 = 0.75;
			// capped at 1 once the cooldown has passed.
			glowScale = Mathf.Min((attackDelay - TimeToNextAttack()) / attackDelay, 1f);
		} else {
			glowScale = Mathf.Lerp(startGlowScale, targetGlowScale, NetworkManager.time - glowChangeTime);
		}
	}

	/// <summary>
	/// Amplifiers showing the small link effect while a player rides the turret, rescanned every
	/// teslaPlayerLinkCheckTime seconds.
	/// </summary>
	List<Amplifier> miniAmps;
	float mobileAmpCheck;
	public void LateUpdate () {
		if(chargedSystem && chargingSystem) {
			// Below 0.1 neither effect shows, from 0.1 to just under 1 only the charging one, and
			// at 1 or more, including amplifier-boosted values, only the charged one.
			if(glowScale < 1f) {
				chargedSystem.SetActive(false);
				if(glowScale < 0.1f) {
					chargingSystem.SetActive(false);
				} else {
					chargingSystem.SetActive(true);
				}
			} else {
				chargingSystem.SetActive(false);
				chargedSystem.SetActive(true);
			}
		}
		if(turret && turret.playerMounted) {
			mobileAmpCheck -= Time.deltaTime;
			if(mobileAmpCheck <= 0f) {
				mobileAmpCheck = PerformanceManager.instance.teslaPlayerLinkCheckTime;
				// Previous links are ended before rescanning so an amplifier that left range stops
				// its effect; ones still in range are started again.
				if(miniAmps != null) {
					foreach(Amplifier a in miniAmps) {
						a.EndEffect();
					}
				}
				miniAmps = GetAmplifiers();
				foreach(Amplifier a in miniAmps) {
					a.StartEffect(0.1f);
				}
			}
		} else {
			// With no mounted player the links are ended once and the list emptied, so this branch
			// is idle on later frames.
			if(miniAmps != null && miniAmps.Count > 0) {
				foreach(Amplifier a in miniAmps) {
					a.EndEffect();
				}
				miniAmps.Clear();
			}
		}
	}

	/// <summary>
	/// Gives every shot the same aim point and collider, then builds the layout through the array
	/// overload.
	/// </summary>
	public LightningTargets GenerateTargets (Vector3 pos, Collider c) {
		Vector3[] positions = new Vector3[shotsPerAttack];
		Collider[] colliders = new Collider[shotsPerAttack];
		for(int i = 0; i < shotsPerAttack; i++) {
			positions[i] = pos;
			colliders[i] = c;
		}
		return GenerateTargets(positions, colliders);
	}

	/// <summary>
	/// For each shot, slot 0 of its block gets the given collider and the next maxLeaps slots get
	/// spark targets found from that shot's position. count advances by maxLeaps+1 per shot whether
	/// or not sparks exist, so with maxLeaps 3 the second shot starts at index 4 and missing sparks
	/// leave null slots. projectilePrefab must be a ChainBomb.
	/// </summary>
	public LightningTargets GenerateTargets (Vector3[] pos, Collider[] targetColliders) {
		ChainBomb prefab = projectilePrefab as ChainBomb;
		LightningTargets targets = new LightningTargets();
		targets.positions = pos;
		targets.colliders = new Collider[pos.Length * (prefab.maxLeaps+1)];
		int count = 0;
		for(int i = 0; i < pos.Length; i++) {
			Collider c = targetColliders[i];
			targets.colliders[count] = c;
			// The set passed to GetSparkTargets holds the direct target's rigidbody, or stays
			// empty when there is no collider.
			HashSet<Rigidbody> h = new HashSet<Rigidbody>();
			if(c) {
				Rigidbody r = c.attachedRigidbody;
				if(!r) {
					r = c.rigidbody;
				}
				h.Add(r);
			}
			Collider[] sparkTargets = prefab.GetSparkTargets(pos[i], h, affect);
			for(int j = 0; j < prefab.maxLeaps; j++) {
				count++;
				if(j > sparkTargets.Length - 1) {
					continue;
				}
				if(sparkTargets[j]) {
					targets.colliders[count] = sparkTargets[j];
				}
			}
			count++;
		}

		return targets;
	}

	/// <summary>
	/// Ends any player-link effects, reads nearby amplifiers and picks a random source point, or
	/// this transform when none are set. It raycasts toward pos against affected layers plus
	/// GROUND, landing at the hit point or at full attackRange along the line. A manual shot that
	/// hits nothing drops its collider.
	/// </summary>
	public override IEnumerator DoAttack (Vector3 pos, Collider c, bool manual) {
		if(miniAmps != null) {
			foreach(Amplifier a in miniAmps) {
				a.EndEffect();
			}
			miniAmps.Clear();
		}
		List<Amplifier> amplifiers = GetAmplifiers();

		Transform sourcePoint = transform;
		if(sourcePoints.Length > 0) {
			sourcePoint = sourcePoints[Mathf.FloorToInt(UnityEngine.Random.value * sourcePoints.Length)];
		}

		Vector3 zap = pos - sourcePoint.position;
		int groundLayer = LayerMask.NameToLayer("GROUND");
		LayerMask layers = affect | (1 << groundLayer);
		
		Vector3 hitPoint = sourcePoint.position + zap.normalized * attackRange;

		RaycastHit hit;
		if(Physics.Raycast(sourcePoint.position, zap, out hit, attackRange, layers)) {
			hitPoint = hit.point;
		} else if(manual) {
			c = null;
		}
		pos = hitPoint;

		LightningTargets targets = GenerateTargets(pos, c);

		// Other clients receive the resolved targets, so they play the same chains without
		// raycasting.
		if(NetworkManager.connected) {
			NetworkLightningAttack(targets);
		}
		yield return StartCoroutine(DoLightningAttack(targets, amplifiers.ToArray()));
	}

	/// <summary>
	/// Encodes each collider as its Stats photon view ID plus that Stats' index for the collider.
	/// Slots with no collider, body or Stats stay 0, which the receiver treats as empty. Sends
	/// positions, both int arrays and fastFireModifier to all other clients.
	/// </summary>
	void NetworkLightningAttack (LightningTargets targets) {
		Vector3[] positions = targets.positions;
		int[] colliderViews = new int[targets.colliders.Length];
		int[] colliderIndices = new int[colliderViews.Length];
		for(int i = 0; i < targets.colliders.Length; i++) {
			Collider c = targets.colliders[i];
			if(c) {
				Rigidbody r = c.attachedRigidbody;
				if(!r) {
					r = c.rigidbody;
				}
				if(r) {
					Stats s = r.GetComponent<Stats>();
					if(s) {
						colliderViews[i] = s.photonView.viewID;
						colliderIndices[i] = s.GetColliderIndex(c);
					}
				}
			}
		}
		photonView.RPC("RPCNetworkLightningAttack", PhotonTargets.Others, new object[]{positions, colliderViews, colliderIndices, fastFireModifier});
	}

	[RPC]
	void RPCNetworkLightningAttack (Vector3[] positions, int[] colliderViews, int[] colliderIndices, float ffm) {
		if(positions == null || colliderViews == null || colliderIndices == null) {
			return;
		}
		if(colliderIndices.Length != colliderViews.Length) {
			return;
		}
		ChainBomb chainPrefab = projectilePrefab as ChainBomb;
		if(positions.Length < shotsPerAttack || colliderViews.Length < shotsPerAttack * (chainPrefab.maxLeaps+1)) {
			return;
		}
		if(float.IsNaN(ffm) || float.IsInfinity(ffm)) {
			return;
		}
		Collider[] colliders = new Collider[colliderViews.Length];
		fastFireModifier = ffm;
		for(int i = 0; i < colliderViews.Length; i++) {
			int viewID = colliderViews[i];
			if(viewID != 0) {
				PhotonView v = PhotonView.Find(viewID);
				if(v) {
					Stats s = v.GetComponent<Stats>();
					if(s) {
						colliders[i] = s.GetCollider(colliderIndices[i]);
					}
				}
			}
		}
		LightningTargets targetInfo = new LightningTargets();
		targetInfo.colliders = colliders;
		targetInfo.positions = positions;

		List<Amplifier> amplifiers = GetAmplifiers();
		
		StartCoroutine(DoLightningAttack(targetInfo, amplifiers.ToArray()));
	}

	/// <summary>
	/// Plays the wind-up, then starts each amplifier 0.05 s apart while summing amplifyDamage. It
	/// fires one chain per shot, schedules the reload sound, and after lingerTime ends the
	/// amplifier effects.
	/// </summary>
	IEnumerator DoLightningAttack (LightningTargets targets, Amplifier[] amplifiers) {
		int damageBonus = 0;
		if(zapping && lastZap) {
			lastZap.EndChain();
		}

		// Half speed when the owner is slowed, otherwise 1; also 1 without stats.
		float speedmod = stats ? stats.HasEffect(Damageable.StatsEffect.SLOW) ? 0.5f : 1f : 1f;

		if(animQueue) {
			animQueue.Play("startfire", speedmod);
		}
		if(sound) {
			sound.StopAndPlay("startfire");
		}

		float wt = windUpTime / speedmod;

		// Glow rises from 1 toward the amplifier count, e.g. with 3 amplifiers it reaches 3 one
		// second after this point.
		if(amplifiers.Length > 0) {
			startGlowScale = 1f;
			targetGlowScale = amplifiers.Length;
			glowChangeTime = NetworkManager.time;
			freezeGlowScale = true;
		}


		for(int i = amplifiers.Length - 1; i >= 0; i--) {
			if(amplifiers[i]) {
				damageBonus += amplifiers[i].amplifyDamage;
				amplifiers[i].StartEffect(fastFireModifier);
				wt -= 0.05f;
				//Yeah we want to do this once per amplifier, just once though, so we put it inside here.
				yield return new WaitForSeconds(0.05f);
			}
		}
		if(animQueue) {
			animQueue.Play("fire", speedmod);
		}
		if(sound) {
			sound.Play("fire");
		}
		float reloadTime = NetworkManager.time + reloadSoundDelay / speedmod;
		ChainBomb chainPrefab = projectilePrefab as ChainBomb;
		// The summed bonus is split across shots by integer division, e.g. 10 over 3 shots gives 3
		// each.
		damageBonus = damageBonus / shotsPerAttack;
		int count = 0;
		for(int i = 0; i < shotsPerAttack; i++) {
			Transform sourcePoint = endOfBarrel;
			int sourceID = -1;
			if(sourcePoints.Length > 0) {
				// Shots cycle through source points, e.g. 2 points and 3 shots use 0, 1, 0; with
				// no points the barrel end is used.
				sourceID = i % sourcePoints.Length;
				sourcePoint = sourcePoints[sourceID];
			}

			// Copies this shot's block of maxLeaps+1 colliders; count walks the array in the
			// layout GenerateTargets built.
			Collider[] colliders = new Collider[(chainPrefab.maxLeaps+1)];
			for(int j = 0; j < colliders.Length; j++) {
				colliders[j] = targets.colliders[count++];
			}

			FireProjectile(targets.positions[i], colliders, sourcePoint, damageBonus);
		}

		// Glow goes back to tracking the cooldown once every shot is fired.
		freezeGlowScale = false;
		if(sound) {
			Invoke("ReloadSound", reloadTime - NetworkManager.time);
		}

		yield return new WaitForSeconds(lingerTime);

		// Effects end after the linger; amplifiers destroyed meanwhile fail the null test and are
		// skipped.
		for(int i = amplifiers.Length - 1; i >= 0; i--) {
			if(amplifiers[i]) {
				amplifiers[i].EndEffect();
			}
		}
	}

	/// <summary>
	/// Spawns the chain at the strike point. amplifyCount is 1 plus the bonus as a fraction of base
	/// damage, e.g. hitDamage 20 and bonus 10 give 1.5. Damage is (hitDamage + bonus) times
	/// fastFireModifier and the specialisation multiplier. Without the attack-speed boost, positive
	/// damage is also scaled by boostMultiplier, floored and kept at least 1. Sparks are set before
	/// Hit runs on the direct target.
	/// </summary>
	void FireProjectile (Vector3 pos, Collider[] colliders, Transform sourcePoint, int damageBonus) {
		Collider c = colliders[0];
		
		if(hitEffect) {
			RecycleManager.instance.InstantiateGameObject(hitEffect, pos, sourcePoint.rotation);
		}
		zapping = true;
		Projectile p = RecycleManager.instance.InstantiateProjectile(projectilePrefab, pos, sourcePoint.rotation, 0);
		ChainBomb chain = p.GetComponent<ChainBomb>();
		chain.amplifyCount = 1f + (1f * damageBonus / hitDamage);
		chain.fastFireModifier = fastFireModifier;
		chain.lightningSource = this;
		lastZap = chain;
		p.owner = ownerTransform ? ownerTransform : transform;
		p.affect = affect;
		p.damage = (hitDamage + damageBonus) * fastFireModifier * specialisationDamageMultiplier;
		p.bliss = stats ? stats.boostAmount : 0;
		if(!attackSpeedBoosted && p.damage > 0f) {
			p.damage = Mathf.FloorToInt(p.damage * stats.boostMultiplier);
			if(p.damage < 1f) {
				p.damage = 1f;
			}
		}
		p.sourcePoint = sourcePoint;
		p.targetPosition = pos;
		p.targetCollider = c;
		p.weapon = this;
		p.boostMultiplier = stats.boostMultiplier;

		chain.SetSparks(colliders);
		p.Hit(pos, c ? c.transform : null);
	}

	/// <summary>
	/// Neither override does anything; remote lightning arrives through RPCNetworkLightningAttack.
	/// </summary>
	public override IEnumerator NetworkDoAttack (Vector3 point, int viewID, int colliderIndex, bool manual) {
		yield return null;
	}

	public override IEnumerator NetworkDoMultiAttack (Vector3[] positions, int[] viewIds, int[] colliderIndices) {
		yield return null;
	}

	/// <summary>
	/// Pairs each source point with the same-index target, aiming at the collider's bounds centre
	/// when there is one. It raycasts as DoAttack does, but keeps the collider on a miss. positions
	/// is overwritten in place, and both arrays need at least sourcePoints.Length entries.
	/// </summary>
	public override IEnumerator DoMultiAttack (Vector3[] positions, Collider[] colliders) {
		List<Amplifier> amplifiers = GetAmplifiers();
		for(int i = 0; i < sourcePoints.Length; i++) {
			Transform sourcePoint = sourcePoints[i];
			Vector3 pos = positions[i];
			Collider c = colliders[i];
			if(c) {
				pos = c.bounds.center;
			}

			Vector3 zap = pos - sourcePoint.position;
			int groundLayer = LayerMask.NameToLayer("GROUND");
			LayerMask layers = affect | (1 << groundLayer);

			Vector3 hitPoint = sourcePoint.position + zap.normalized * attackRange;
			
			RaycastHit hit;
			if(Physics.Raycast(sourcePoint.position, zap, out hit, attackRange, layers)) {
				hitPoint = hit.point;
			}
			pos = hitPoint;
			positions[i] = pos;
		}

		LightningTargets targets = GenerateTargets(positions, colliders);
		
		if(NetworkManager.connected) {
			NetworkLightningAttack(targets);
		}
		yield return StartCoroutine(DoLightningAttack(targets, amplifiers.ToArray()));
	}
}
