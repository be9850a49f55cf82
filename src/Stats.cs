using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Stats : Damageable
{
	/// <summary>
	/// Filled from a SeedCollector on the same object in Awake, and again in Start if still null;
	/// its stored seed count is added to the seeds scattered on death.
	/// </summary>
	internal SeedCollector seeds;
	/// <summary>
	/// Caps healing and is the denominator of every health ratio here. Awake fills health to this
	/// value, Start then scales it by startingHealthPercentage, and RPCHealthState can overwrite
	/// it.
	/// </summary>
	public float maxHealth = 100;
	public bool canHeal = true;
	/// <summary>
	/// Start and OnReviveRecycled set health to maxHealth * this / 100. For example, a 200 max at
	/// 50 starts at 100. Start skips this when health was already assigned.
	/// </summary>
	public int startingHealthPercentage =  100;
	internal int killScore = 100;
	/// <summary>
	/// Sets the gizmo radius and scales the health bar's thickness and icon size. It also caps the
	/// per-hit effect budget at min(1, monsterSize).
	/// </summary>
	public float monsterSize = 1;

	/// <summary>
	/// When a positive hit's type matches, Damage halves it for resistance and doubles it for
	/// vulnerability. NONE never matches, because Damage skips typeless hits.
	/// </summary>
	[HideInInspector]
	public DamageType resistance = DamageType.NONE;
	[HideInInspector]
	public DamageType vulnerability = DamageType.NONE;
	/// <summary>
	/// Resource pickups dropped on death. The whole part always spawns and the fraction is a
	/// chance: 2.3 gives 2 pickups plus a 30% chance of a third.
	/// </summary>
	internal float resourceAmount;
	/// <summary>
	/// Read the same way as resourceAmount: the whole part always drops, and the fraction is the
	/// chance of one extra seed.
	/// </summary>
	public float seedsDropped = 0;

	/// <summary>
	/// Set once health has an explicit value, by Start, SetHealth, RPCHealthState or a revive.
	/// Until then, serialization sends maxHealth in place of _health.
	/// </summary>
	internal bool healthAssigned;

	/// <summary>
	/// Network-clock time and amount of the latest hit and heal. They drive damage-chunk grouping,
	/// the shader flash and pulse, and the health bar's fade.
	/// </summary>
	internal float lastDamageTime;
	internal float lastDamageAmount;
	internal float lastHealTime;
	internal float lastHealAmount;
	/// <summary>
	/// Only read by UpdateHealthMaterial for the command pulse; zero turns the pulse off.
	/// </summary>
	internal float lastCommandTime;

	[HideInInspector]
	public bool noScoreThisTime;

	/// <summary>
	/// When set, Damage forwards the whole call to this Stats and applies nothing here; OnRecycling
	/// clears it.
	/// </summary>
	internal Stats passOnDamage;

	/// <summary>
	/// Stops Explode from disabling the other behaviours and stops CompleteExplode from recycling
	/// the object.
	/// </summary>
	public bool noDestroy;

	/// <summary>
	/// Enables the last-chance state: at zero health the object stays at 0 for lastChanceDuration
	/// seconds before it can explode. Update closes the window after lastChanceResetTime seconds,
	/// or once health passes half of max.
	/// </summary>
	[HideInInspector]
	public bool lastChanceRepair;
	float lastChanceDuration = 5;
	float lastChanceResetTime = 20;

	[SerializeField]
	float _health;
	public float health
	{
		get
		{
			return _health;
		}
	}

	/// <summary>
	/// Raised by OnDamaged with the attacker and the final scaled amount, both for hits applied
	/// here and for hits forwarded to the owner.
	/// </summary>
	public delegate void OnDamagedCallback(Transform attacker, float amount);
	public event OnDamagedCallback onDamagedCallback;
	/// <summary>
	/// Damage calls this after a hit lands locally or after it is sent to the owner. A hit on a
	/// dead object, or one that made it explode, does not reach it.
	/// </summary>
	public virtual void OnDamaged(Transform attacker, float amount)
	{
		if (onDamagedCallback != null)
		{
			onDamagedCallback(attacker, amount);
		}
	}

	/// <summary>
	/// Records the signed boost at the moment of the call, then re-checks after 0.1 seconds so
	/// CheckBoost can compare the settled value against this one.
	/// </summary>
	public virtual void OnBoosted()
	{
		lastBoost = boostAmount;
		if (negativeBoost)
			lastBoost = -lastBoost;

		Invoke("CheckBoost", 0.1f);
	}

	/// <summary>
	/// The sign flips when negativeBoost is set, so a boost counts as rising only if its signed
	/// value grew and is positive. In that case one random boost clip plays at the default volume
	/// and distance. For example, a change from 1 to 3 plays a clip, while a change from 3 to 1 or
	/// from -1 to 0 does not. The signed value is stored either way.
	/// </summary>
	public virtual void CheckBoost()
	{
		int b = boostAmount;
		if (negativeBoost)
			b = -b;

		if (b > lastBoost && b > 0 && voicePack != null && voiceAudio != null && voiceAudio.enabled && voicePack.boostSounds.Length > 0)
		{
			AudioClip clip = voicePack.boostSounds[Mathf.FloorToInt(Random.value * voicePack.boostSounds.Length)];
			voiceAudio.volume = defaultVoiceAudioVolume;
			voiceAudio.minDistance = defaultVoiceAudioMinDistance;
			voiceAudio.clip = clip;
			voiceAudio.Play();
		}

		lastBoost = b;
	}

	/// <summary>
	/// A dead revivable object keeps its layer, shows the revive icon and progress bar, and turns
	/// incoming heals into revive progress.
	/// </summary>
	public bool revivable = false;
	public Texture2D reviveIcon;
	/// <summary>
	/// Runs from 0 to 1. Each heal on a dead revivable object adds 4% of the heal amount, and
	/// progress decays once heals stop. It is streamed only when revivable is set.
	/// </summary>
	float reviveProgress = 0f;

	public bool immobile = false;

	/// <summary>
	/// Awake adds every Stats to this list, and this class never removes one, so HealthSort has to
	/// cope with destroyed entries.
	/// </summary>
	public static List<Stats> allStats;

    public VoicePack voicePack;
    public AudioSource voiceAudio;

    /// <summary>
    /// Makes Damage return 0 at once. cannotDie instead lets damage apply but holds health at 1.
    /// </summary>
    public bool invulnerable = false;
    public bool cannotDie = false;

    /// <summary>
    /// Instantiated as a child in Awake. Update plays it while health is below 75% and the level is
    /// still running.
    /// </summary>
    public AudioSource burningSoundPrefab;
	AudioSource burningSound;

    private int lastBoost = 0;

	public GameObject repairCompleteEffect;
	/// <summary>
	/// Limits the REPAIRED text to once every five seconds; zero means it has never been shown.
	/// </summary>
	float lastFinishText = 0;

	/// <summary>
	/// Spawns a pooled float text and the optional effect. A call within five seconds of the last
	/// shown text does nothing.
	/// </summary>
	public virtual void FinishedRepair()
	{
		if (lastFinishText == 0 || Time.time - lastFinishText > 5) {
			GameObject ob = RecycleManager.instance.InstantiateGameObject (ObjectManager.instance.damageFloatText.gameObject, transform.position, transform.rotation);
			DamageFloatText dft = ob.GetComponent<DamageFloatText> ();
			dft.SetText ("REPAIRED", dft.healColour, dft.friendlyBackgroundColour);
			if (repairCompleteEffect)
				Instantiate (repairCompleteEffect, transform.position, transform.rotation);
			lastFinishText = Time.time;
		}
	}

	/// <summary>
	/// A copy of the voice pack's complaints, built on first use and sorted by the complaint type's
	/// own comparison. The first entry whose threshold is above the current health percent wins, so
	/// this order decides which line plays.
	/// </summary>
	List<VoicePack.DamageComplaint> sortedDamageComplaints;

	/// <summary>
	/// Seconds left of the current voice clip, adjusted for pitch. Update counts it down, and the
	/// health bar shows a speaking icon while it is positive.
	/// </summary>
	internal float speakingTime = 0;
	/// <summary>
	/// Keeps the health bar visible for two seconds beyond the clip; DrawHealthBar sets it and
	/// Update counts it down.
	/// </summary>
	float showSpeakingTime = 0;

	/// <summary>
	/// True while the last-chance window is open. DealWithDamage sets it, and Update or OnRecycling
	/// clears it; lastChanceTime holds the window's start.
	/// </summary>
	internal bool usedLastChance = false;
	float lastChanceTime = 0;
	/// <summary>
	/// Plays at most one complaint per call, chosen by health percent and rate-limited per
	/// complaint by the voice pack's minimumComplainDelay.
	/// </summary>
	public void ComplainAboutDamage()
	{
		if (voicePack == null || voiceAudio == null)
			return;

		if (!voicePack.enabled)
			return;

		// Built once, on the first call. Zeroing lastTriggered marks every complaint as never
		// played, so the first match fires at once.
		if (sortedDamageComplaints == null) {
			sortedDamageComplaints = new List<VoicePack.DamageComplaint>(voicePack.damageComplaints);
			sortedDamageComplaints.Sort();
			for (int i=0; i<sortedDamageComplaints.Count; i++)
				sortedDamageComplaints[i].lastTriggered = 0;
		}

		if (sortedDamageComplaints.Count < 1)
			return;

		// Health as a percentage, e.g. 30 of 120 gives 25.
		float ratio = (100 * health / maxHealth);

		// The loop stops at the first complaint whose threshold is above the ratio, even if that
		// complaint is still cooling down, so later entries are not reached while it matches.
		for (int i = 0; i < sortedDamageComplaints.Count; i ++) {
			if (ratio < sortedDamageComplaints [i].healthPercentage) {
				// Zero means never triggered; otherwise the complaint waits minimumComplainDelay
				// seconds of network time after its last play.
				if (sortedDamageComplaints [i].lastTriggered == 0 || NetworkManager.time > sortedDamageComplaints [i].lastTriggered + voicePack.minimumComplainDelay) {
					sortedDamageComplaints [i].lastTriggered = NetworkManager.time;
					//what clip?
					AudioClip clip = sortedDamageComplaints [i].sounds [Mathf.FloorToInt (Random.value * sortedDamageComplaints [i].sounds.Length)];
					if (clip) {
						// A complaint volume or distance near zero means use the default stored in
						// Awake; otherwise it multiplies that default.
						voiceAudio.clip = clip;
						//what volume
						if (sortedDamageComplaints [i].volume > 0.001f)
							voiceAudio.volume = (sortedDamageComplaints [i].volume * defaultVoiceAudioVolume);
						else
							voiceAudio.volume = defaultVoiceAudioVolume;
						//and the radius of aggro
						if (sortedDamageComplaints [i].minDistance > 0.001f)
							voiceAudio.minDistance = (defaultVoiceAudioMinDistance * sortedDamageComplaints [i].minDistance);
						else
							voiceAudio.minDistance = defaultVoiceAudioMinDistance;

						//force this sound
						int oldPriority = voiceAudio.priority;
						// A lower priority number means higher priority, so the clip starts at,
						// e.g., 38 instead of 128. The old value is restored right after Play.
						voiceAudio.priority = Mathf.FloorToInt (oldPriority * 0.3f);
						voiceAudio.Play ();
						voiceAudio.priority = oldPriority;

						// Clip length divided by pitch gives the real playing time: a 2-second
						// clip at pitch 0.5 lasts 4 seconds.
						speakingTime = voiceAudio.clip.length / voiceAudio.pitch;
					} else
						Debug.LogError ("clip missing in the complain module");
				}

				break;
			}
		}
	}

	/// <summary>
	/// Returns the scaled amount that was applied or sent. It returns 0 when invulnerable or while
	/// AI is paused, and returns the target's result when the hit is forwarded.
	/// </summary>
	public override float Damage(Transform attacker, float amount, Vector3 location, DamageType type, Collider colliderHit, Vector3? origin)
	{
		if (invulnerable)
			return 0;

		if (AI.pauseAllAI)
			return 0;

		if (passOnDamage)
			return passOnDamage.Damage(attacker, amount, location, type, colliderHit, origin);

		// Friendly objects take 25% more damage for each extra player: 40 damage with three
		// players becomes 40 * 1.5 = 60.
		int numPlayers = Player.players.Count;
		//player population living modifiers
		if (!isEnemy && numPlayers > 1) 
		{
			amount *= (1 + (numPlayers - 1) * 0.25f);
		}

		// Type scaling applies only to positive, typed hits. A type that is both the resistance
		// and the vulnerability is halved and then doubled, so the hit ends unchanged.
		if (amount > 0 && type != DamageType.NONE)
		{
			if (resistance == type)
				amount = amount / 2;
			if (vulnerability == type)
				amount = amount * 2;
		}

		// A copy owned elsewhere leaves its own health alone. It sends the amount to the owner, or
		// to the master client when the view has no owner, and takes the result from the
		// serialized health. OnDamaged still fires here.
		if (NetworkManager.connected && !isMyNetworkObject) 
		{
			//send the update to the server - I don't own this damageable
			if (photonView.owner != null) {
				photonView.RPC("RPCDamaged", photonView.owner, location, amount);
			}
			else {
				photonView.RPC("RPCDamaged", PhotonTargets.MasterClient, location, amount);
			}
			OnDamaged (attacker, amount);
		} 
		else
		{
			// The owning copy applies the hit here. OnDamaged fires only if the object was alive
			// and did not explode from this hit.
			if (DealWithDamage (location, amount))
				OnDamaged (attacker, amount);
		}

		UpdateHealthMaterial ();

		return amount;
	}

	/// <summary>
	/// Float text reused for hits that arrive within 0.2 seconds of each other, so rapid hits add
	/// up into one number.
	/// </summary>
	DamageFloatText damageFloatText;
	float floatChunkAmount;
	float floatChunkStart;
	float chunkStartTime;
	/// <summary>
	/// Effect budget: each hit that plays sound and effect adds 0.25, and Update takes off 0.1 per
	/// frame. With monsterSize 1, about four quick hits play effects before the rest are skipped.
	/// </summary>
	float effectsPerformanceCount;

	public GameObject damageEffectPrefab;

	/// <summary>
	/// Returns true when the hit was applied and the object lives on. Returns false when it was
	/// already dead or when this hit made it explode.
	/// </summary>
	bool DealWithDamage(Vector3 location, float amount)
	{
		if (dead)
			return false;

		// Health drops before any clamping. A negative amount therefore raises health, and the max
		// cap that Heal applies is not used here.
		_health -= amount; 

		if (GameGUIManager.instance && GameGUIManager.instance.damageNumbers) {
			// A hit within 0.2 seconds of the current text's start is added to its total and the
			// text moves back above the object; otherwise a new pooled text starts a new total.
			if (damageFloatText && NetworkManager.time - floatChunkStart < 0.2f) {
				floatChunkAmount += amount;
				damageFloatText.SetDamage (floatChunkAmount, this);
				damageFloatText.transform.position = transform.position + Vector3.up;
			} else {
				//set off the floating damage text
				GameObject ob = RecycleManager.instance.InstantiateGameObject (ObjectManager.instance.damageFloatText.gameObject, transform.position + Vector3.up, transform.rotation);
				damageFloatText = ob.GetComponent<DamageFloatText> ();
				damageFloatText.SetDamage (amount, this);

				floatChunkStart = NetworkManager.time;
				floatChunkAmount = amount;
			}
		}
		
		// Health at or below zero is clamped. A unit with cannotDie true is held at 1. Otherwise health
		// is set to 0. A unit with lastChanceRepair true then survives at 0 for lastChanceDuration
		// seconds, and the first hit after that window explodes it. Update handles the case where
		// no further hit arrives.
		if (health <= 0) 
		{
			if (cannotDie)
				_health = 1;
			else
			{
				_health = 0;
				if (lastChanceRepair)
				{
					//last chance to get revived!
					if (!usedLastChance)
					{
						//first time the ball is in our court
						lastChanceTime = NetworkManager.time;
						// Only the first zero-health hit sets the start time, so later hits in the
						// window measure from that first one.
						usedLastChance = true;
					}
					else if (NetworkManager.time - lastChanceTime > lastChanceDuration)
					{
						//no chance left...
						Explode ();
						// Returning false also skips the chunk, the effects and the complaint for
						// the hit that caused the explosion.
						return false;
					}
				}
				else
				{
					//no chance this time
					Explode ();
					return false;
				}
			}
		}

		// A hit joins the running chunk only if the chunk began less than a second ago and the
		// last hit or heal was within damageChunkDuration. Hits of 10 at 0, 0.3 and 0.6 seconds
		// make a chunk of 30; a fourth hit at 1.1 seconds starts a new chunk.
		if (NetworkManager.time - chunkStartTime < 1f && NetworkManager.time - Mathf.Max(lastDamageTime, lastHealTime) < damageChunkDuration) 
		{
			damageChunkAmount += amount;
		} 
		else 
		{
			damageChunkAmount = amount;
			chunkStartTime = NetworkManager.time;
		}

		if (effectsPerformanceCount < Mathf.Min(1, monsterSize))
		{
			if (sound && maxHealth > 0)
			{
				// Volume grows with the square of the hit's share of max health. A 10% hit gives
				// 0.25 + 0.01 * 75 = 1, and the bonus above 0.25 is capped at 2.
				float ratio = amount / maxHealth;
				sound.PlayVolume("damaged", 0.25f + Mathf.Clamp(ratio * ratio * 75, 0, 2));
			}
			
			if (damageEffectPrefab != null)
				RecycleManager.instance.InstantiateGameObject(damageEffectPrefab, location, transform.rotation);
			effectsPerformanceCount += 0.25f;
		}

		lastDamageTime = NetworkManager.time;
		lastDamageAmount = amount;

		ComplainAboutDamage ();

		return true;
	}

	/// <summary>
	/// Runs on the owner for hits sent by other clients. The amount arrives already scaled by the
	/// sender, and OnDamaged is not raised here.
	/// </summary>
	[RPC]
	public void RPCDamaged(Vector3 location, float amount)
	{
		DealWithDamage (location, amount);
	}

	public void Heal(float amount){
		Heal (amount, false);
	}

	/// <summary>
	/// Heal sets these flags for half a second; Update counts the times down and clears the flags.
	/// </summary>
	internal bool blissBoostedHealing = false;
	internal float boostHealingDisplayTime = 0f;

	internal float healingDisplayTime = 0f;
	internal bool healing = false;

	internal AnimationQueue animQueue;
	internal Weapon weapon;
	internal SoundController sound;

	/// <summary>
	/// Feedback on a copy owned elsewhere when the serialized health rises: a float text and a
	/// chunk update. Health itself is not touched here, because the caller overwrites it
	/// afterwards.
	/// </summary>
	void NetworkHealed(float amount)
	{
		GameObject ob = RecycleManager.instance.InstantiateGameObject (ObjectManager.instance.damageFloatText.gameObject, transform.position, transform.rotation);
		DamageFloatText dft = ob.GetComponent<DamageFloatText> ();
		dft.SetHeal (amount);

		if (NetworkManager.time - chunkStartTime < 1f && NetworkManager.time - Mathf.Max(lastDamageTime, lastHealTime) < damageChunkDuration) 
		{
			damageChunkAmount -= amount;
		} 
		else 
		{
			// Heals are stored as negative chunk amounts, which the bar and icon draw in heal
			// colours.
			damageChunkAmount = -amount;
			chunkStartTime = NetworkManager.time;
		}
		lastHealAmount = amount;
		lastHealTime = NetworkManager.time;
	}

	/// <summary>
	/// Gives a copy owned elsewhere the same hit feedback as DealWithDamage: chunk, float text,
	/// complaint, sound, effect and hit animation. It does not update lastDamageAmount or the
	/// effect budget, and it has no death handling. The effect spawns at the object's pivot.
	/// </summary>
	void NetworkDamaged(float amount)
	{
		if (NetworkManager.time - chunkStartTime < 1f && NetworkManager.time - Mathf.Max(lastDamageTime, lastHealTime) < damageChunkDuration) 
		{
			damageChunkAmount += amount;
		} 
		else 
		{
			damageChunkAmount = amount;
			chunkStartTime = NetworkManager.time;
		}

		// Set after the chunk test, so that test still compares against the previous hit's time.
		lastDamageTime = NetworkManager.time;

		if (GameGUIManager.instance && GameGUIManager.instance.damageNumbers) 
		{
			if (damageFloatText && NetworkManager.time - floatChunkStart < 0.2f) 
			{
				floatChunkAmount += amount;
				damageFloatText.SetDamage (floatChunkAmount, this);
				damageFloatText.transform.position = transform.position + Vector3.up;
			} 
			else 
			{
				//set off the floating damage text
				GameObject ob = RecycleManager.instance.InstantiateGameObject (ObjectManager.instance.damageFloatText.gameObject, transform.position + Vector3.up, transform.rotation);
				damageFloatText = ob.GetComponent<DamageFloatText> ();
				damageFloatText.SetDamage (amount, this);

				floatChunkStart = NetworkManager.time;
				floatChunkAmount = amount;
			}
		}

		ComplainAboutDamage ();

		if (sound)
			sound.Play ("damaged");

		if (damageEffectPrefab != null)
			RecycleManager.instance.InstantiateGameObject(damageEffectPrefab, transform.position, transform.rotation);

		if (animQueue)
			animQueue.Play ("hit", 1f, false);
	}

	/// <summary>
	/// Also runs when a pooled object is reactivated, which turns off damage particles still
	/// emitting from the previous life.
	/// </summary>
	void OnEnable()
	{
		ResetDamageParticles ();
	}

	/// <summary>
	/// Seconds during which consecutive hits and heals join one chunk and that chunk stays drawn on
	/// the bar and icon.
	/// </summary>
	internal float damageChunkDuration = 0.4f;
	internal float damageChunkAmount = 0;
	/// <summary>
	/// The shader values last written to the renderers; a new property block is pushed only when
	/// one of them changes.
	/// </summary>
	float lastCommandVal = 0;
	float lastDamageVal = 0;
	float lastHealVal = 0;
	float lastFlashVal = 0;
	MaterialPropertyBlock materialBlock;

	/// <summary>
	/// Computes four shader values from the health ratio and the times of the last command, hit and
	/// heal, then pushes them to every child renderer through one shared property block.
	/// </summary>
	internal void UpdateHealthMaterial()
	{
		float pulseTime = 0.25f;
		float healthRatio = health / maxHealth;

		float commandPulse = 0;
		if (lastCommandTime != 0 && NetworkManager.time - lastCommandTime < pulseTime)
			commandPulse = Mathf.Sin ((NetworkManager.time - lastCommandTime)) * Mathf.PI / (2 * pulseTime);

		// The damage pulse grows as health falls: 0.3 at zero health and 0.15 at half.
		float dmgPulse = 0.3f * (1 - healthRatio);
		float healPulse = 0;
		float flashFreq = 0.1f;
		float flashVal = 0;
		// The flash is 1 for the first 0.1 seconds after a hit and 0 otherwise.
		if (lastDamageTime != 0 && NetworkManager.time - lastDamageTime < flashFreq)
			flashVal = (1);
		if (lastHealTime != 0 && healthRatio < 1 && NetworkManager.time - lastHealTime < pulseTime)
			healPulse = 0.25f + 0.5f * ((1 - healthRatio) * Mathf.Sin ((NetworkManager.time - lastHealTime)) * Mathf.PI / (2 * pulseTime));
		if (healPulse < 0)
			healPulse = 0;
		if (dmgPulse < 0)
			dmgPulse = 0;

		//dont update those cpu intense renderers and colours except when there is a change
		if (commandPulse != lastCommandVal || healPulse != lastHealVal || dmgPulse != lastDamageVal || flashVal != lastFlashVal) 
		{
			if (materialBlock == null)
				materialBlock = new MaterialPropertyBlock ();
			materialBlock.Clear ();
			materialBlock.AddFloat ("_CommandPulseVal", commandPulse);
			materialBlock.AddFloat ("_DamagePulseVal", dmgPulse);
			materialBlock.AddFloat ("_HealPulseVal", healPulse);
			materialBlock.AddFloat ("_DamageFlashVal", flashVal);

			// The renderers come from Awake and include inactive children.
			for (int i =0; i<renderers.Length; i++)
			{
				Renderer r = renderers [i];
				r.SetPropertyBlock (materialBlock);
			}

			lastCommandVal = commandPulse;
			lastHealVal = healPulse;
			lastDamageVal = dmgPulse;
			lastFlashVal = flashVal;
		}
	}

	/// <summary>
	/// effects and effectTimes are indexed by the StatsEffect value.
	/// </summary>
	public bool HasEffect(StatsEffect effect)
	{
		return effects [(int)effect];
	}

	/// <summary>
	/// Reapplying a running effect adds the time to its end. An effect ending at 10 and reapplied
	/// with 5 now ends at 15, while a new effect ends time seconds from now. Update clears effects
	/// whose end has passed.
	/// </summary>
	public override void ApplyStatsEffect(StatsEffect effect, Transform attacker, float time)
	{
		if (effects [(int)effect])
		{
			//extend its life
			effectTimes [(int)effect] += time;
		}
		else
		{
			effects [(int)effect] = true;
			effectTimes [(int)effect] = NetworkManager.time + time;
		}
	}

	/// <summary>
	/// Health is capped at maxHealth, but the float text and the chunk use the full amount
	/// requested: a 50 heal on 90 of 100 shows 50 and stores a chunk of -50.
	/// </summary>
	public virtual void Heal(float amount, bool boosted)
	{
		if (boosted) {
			boostHealingDisplayTime = 0.5f;
			blissBoostedHealing = true;
		}

		healingDisplayTime = 0.5f;
		healing = true;
		
		_health += amount;
		if (_health > maxHealth)
			_health = maxHealth;

		//set off the floating damage text
		GameObject ob = RecycleManager.instance.InstantiateGameObject (ObjectManager.instance.damageFloatText.gameObject, transform.position, transform.rotation);
		DamageFloatText dft = ob.GetComponent<DamageFloatText> ();
		dft.SetHeal (amount);
		if (NetworkManager.time - chunkStartTime < 1f && NetworkManager.time - Mathf.Max(lastDamageTime, lastHealTime) < damageChunkDuration) 
		{
			damageChunkAmount -= amount;
		} 
		else 
		{
			damageChunkAmount = -amount;
			chunkStartTime = NetworkManager.time;
		}
		lastHealAmount = amount;
		lastHealTime = NetworkManager.time;

		// A dead revivable object also gains 4% of the heal as revive progress. A single 26-point
		// heal reaches 1.04, which is above 1, so it revives; a 25-point heal reaches exactly 1
		// and does not.
		if (dead && revivable)
		{
			lastHealTime = NetworkManager.time;
			reviveProgress += amount * 0.04f;

			if (reviveProgress > 1f)
			{
				reviveProgress = 0;
				Revive();
			}
		}
	}

	public virtual void Wakeup()
	{
		
	}

	public ParticleSystem badBlissSystem;
	public ParticleSystem goodBlissSystem;

	/// <summary>
	/// In play mode, caches the view and components and stores the voice source's defaults before
	/// any complaint scales them. It then fills health to max, silences the bliss particles,
	/// creates the burning sound and registers in allStats before calling Wakeup.
	/// </summary>
	private void Awake()
	{
		if (!Application.isPlaying)
			return;
		
		photonView = base.GetComponent<PhotonView> ();

		if (voiceAudio) {
			defaultVoiceAudioMinDistance = voiceAudio.minDistance;
			defaultVoiceAudioVolume = voiceAudio.volume;
		}

		_health = maxHealth;

		if (IntroScene.instance && Application.loadedLevel < 2)
		{
			//we are in this scene straight from the unity editor
			//we don't want PUN stuff available at all!
			Destroy (photonView);
		}

		// Includes inactive children, so renderers enabled later still receive the health material
		// values.
		renderers = GetComponentsInChildren<Renderer> (true);
		weapon = GetComponent<Weapon> ();
		sound = GetComponent<SoundController> ();
		seeds = GetComponent<SeedCollector> ();
		animQueue = GetComponent<AnimationQueue> ();

		if (badBlissSystem) {
			badBlissSystem.enableEmission = false;
			// Emission is turned off and existing particles are cleared, so the bliss effects stay
			// hidden until Update turns them on.
			badBlissSystem.SetParticles(new ParticleSystem.Particle[0], 0);
			if (badBlissSystem.audio)
				badBlissSystem.audio.Stop();
		}
		if (goodBlissSystem) {
			goodBlissSystem.enableEmission = false;
			goodBlissSystem.SetParticles(new ParticleSystem.Particle[0], 0);
			if (goodBlissSystem.audio)
				goodBlissSystem.audio.Stop();
		}

		originalLayer = gameObject.layer;

		if (burningSoundPrefab)
		{
			// The burning sound becomes a child so it follows the object; it sits at local offset
			// (1, 1, 1).
			burningSound = Instantiate(burningSoundPrefab) as AudioSource;
			burningSound.transform.parent = transform;
			burningSound.transform.localRotation = Quaternion.identity;
			burningSound.transform.localPosition = Vector3.one;
			burningSound.transform.localScale = Vector3.one;
		}

		if (allStats == null)
			allStats = new List<Stats> ();
		allStats.Add (this);
		addedToList = true;

		Wakeup ();
	}

	/// <summary>
	/// Orders allStats from the highest health ratio to the lowest, with destroyed entries first.
	/// </summary>
	public static void SortStatsByHealth()
	{
		allStats.Sort(HealthSort);
	}

	public static int HealthSort(Stats a, Stats b)
	{
		
		if (a == b)
			return 0;
		if (!a)		//destroyed
			return -1;
		if (!b)
			return 1;

		// For example, 50 of 100 (0.5) sorts before 30 of 100 (0.3).
		float ratioA = a.health * 1.0f / a.maxHealth;
		float ratioB = b.health * 1.0f / b.maxHealth;

		if (ratioA < ratioB)
			return 1;
		if (ratioB < ratioA)
			return -1;

		return 0;
	}

	/// <summary>
	/// Writes and reads have to match in order, and in the revivable flag, on both ends, because
	/// the stream carries values without names. Velocity is always written, as zero when there is
	/// no rigidbody.
	/// </summary>
	public virtual void StatsSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			if (rigidbody)
				stream.SendNext(rigidbody.velocity);
			else
				stream.SendNext(Vector3.zero);

			if (revivable)
				stream.SendNext(reviveProgress);
		}
		else
		{
			networkVelocity = (Vector3)stream.ReceiveNext();

			if (revivable)
				reviveProgress = (float)stream.ReceiveNext();
		}
	}

	/// <summary>
	/// Sends health and max to one player only once health has been assigned, then gives subclasses
	/// a hook for their own state.
	/// </summary>
	public void SendNetworkState(PhotonPlayer otherPlayer)
	{
		if (healthAssigned)
			photonView.RPC("RPCHealthState", otherPlayer, _health, maxHealth);

		StatsOnSendNetworkState(otherPlayer);
	}

	[RPC]
	public void RPCHealthState(float h, float mh)
	{
		healthAssigned = true;
		_health = h;
		maxHealth = mh;
	}

	public virtual void StatsOnSendNetworkState(PhotonPlayer otherPlayer)
	{

	}

	/// <summary>
	/// The stream order is fixed: position, yaw, health (or maxHealth while unassigned), the
	/// StatsSerializeView block, then the rigidbody rotation if enabled. The reader consumes the
	/// same sequence. Only yaw is sent, so pitch and roll reach other copies only through the
	/// rigidbody rotation.
	/// </summary>
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation.eulerAngles.y);
			stream.SendNext(healthAssigned ? _health : maxHealth);

			StatsSerializeView(stream, info);

			if (serializeRigidbody)
				stream.SendNext(rigidbody.rotation);
		}
		else
		{
			// The pose before this packet is kept as the starting point for interpolation in
			// UpdatePositionFromNetwork.
			oldPosition = transform.position;
			oldRotation = transform.rotation;

			networkPosition = (Vector3)stream.ReceiveNext();
			float yRotation = (float)stream.ReceiveNext();
			networkRotation = Quaternion.Euler(0, yRotation, 0);
			float networkHealth = (float)stream.ReceiveNext();

			// An inactive object still reads the whole stream so the later fields stay aligned,
			// but it ignores the health value and the update time.
			if (gameObject.activeInHierarchy)
			{
				networkHaveData = true;
				networkLastUpdate = NetworkManager.time;

				// Feedback fires only from the second packet after healthAssigned is set here. The
				// first packet after spawning or recycling just takes the value without showing it
				// as a hit or heal.
				if (healthWasAssigned)
				{
					if (networkHealth < _health)
						NetworkDamaged(_health - networkHealth);
					else if (networkHealth > _health)
						NetworkHealed(networkHealth - _health);
				}

				healthWasAssigned = healthAssigned;
				_health = networkHealth;
			}

			StatsSerializeView(stream, info);

			if (serializeRigidbody)
				networkRigidbodyRotation = (Quaternion)stream.ReceiveNext();
		}
	}

	/// <summary>
	/// Cached in Awake and destroyed there when running straight from the intro scene, which is why
	/// many uses check it first.
	/// </summary>
	internal PhotonView photonView;

	/// <summary>
	/// Volume and min distance of the voice source as set on the object and read in Awake;
	/// complaints and boost sounds scale from these.
	/// </summary>
	internal float defaultVoiceAudioMinDistance;
	internal float defaultVoiceAudioVolume;

	private void ResetDamageParticles()
	{
		if (damageParticles != null) {
			foreach (ParticleDamageSystem pds in damageParticles) {
				if (pds != null)
					pds.system.enableEmission = false;
				else
					Debug.LogError (name + " HAD A NULL DAMAGE PARTICLE!");
			}
		}
	}
	/// <summary>
	/// Filled in Start from a ParticleDamageFX child, which also stores each system's original
	/// size, rate and lifetime for later scaling.
	/// </summary>
	private ParticleDamageSystem[] damageParticles;

	internal bool addedToList = false;

	internal bool networkHaveData = false;
	internal float networkLastUpdate = 0;
	internal Vector3 networkPosition;
	internal Quaternion networkRotation;
	internal bool healthWasAssigned = false;
	public bool serializeRigidbody = false;		// turn this on if the rigidbody is completely important to control (but switch off if your wake calls call network set or the rigidbody twitches in the network)
	internal Quaternion networkRigidbodyRotation;
	internal Vector3 networkVelocity = Vector3.zero;
	/// <summary>
	/// The health ratio last applied to the damage particles; -1 forces the first update.
	/// </summary>
	float lastRatio = -1;

	float lastBlissDamageCheck = 0;

	/// <summary>
	/// True once health has reached max. Update skips particle and material updates while it holds,
	/// and any health below max other than exactly zero clears it.
	/// </summary>
	bool undamaged = false;
	float blissHealAmount = 5;       // how many health points per second are gained via blissing
	float blissHealTime = 0.5f;      // the time between each 'pulse' of healing
	float nextBlissHeal = 0;         // the number of seconds before this ship heals again

	public virtual void StatsLateUpdate()
	{

	}

	/// <summary>
	/// A copy owned elsewhere follows the network pose after the frame's Update calls have run; the
	/// subclass hook runs afterwards.
	/// </summary>
	private void LateUpdate()
	{
		if (!isMyNetworkObject)
		{
			UpdatePositionFromNetwork();
		}

		StatsLateUpdate();
	}

	internal Vector3 oldPosition;
	internal Quaternion oldRotation;

	/// <summary>
	/// In play mode, finishes setup that needs children and other components: damage-particle
	/// baselines, starting health if none was assigned, missing component references, then Startup
	/// and a default health bar anchor.
	/// </summary>
	private void Start()
	{
		if (!Application.isPlaying)
		{
			//are we Editing?
			//doooh because of this line... the editor plays when you edit Stats (selecting new voicepack, showing voice audio objects etc)
			if (voicePack != null && voiceAudio == null)
			{
				//give us an audio source for the voice pack! (we need 3D sound beyond sfx/music)
				voiceAudio = SoundManager.instance.UpdateVoiceAudio(transform);
			}

			return;
		}

		ParticleDamageFX pdfx = GetComponentInChildren<ParticleDamageFX> ();

		if (pdfx) {
			damageParticles = pdfx.damageParticles;
			foreach (ParticleDamageSystem pds in damageParticles) {
				// The original size, rate and lifetime are saved here because Update overwrites
				// the live values as health falls.
				pds.damageParticleSize = pds.system.startSize;
				pds.damageParticleRate = pds.system.emissionRate;
				pds.damageParticleLifetime = pds.system.startLifetime;
			}
		}
		ResetDamageParticles ();

		//do we have a starting health?
		if (!healthAssigned) {
			// A 200 max at 50 percent starts at 100. Health set earlier by SetHealth or
			// RPCHealthState is kept.
			_health = maxHealth * startingHealthPercentage / 100;
			healthAssigned = true;
		}

		//do we have weapon and sound members assigned?
		if (!weapon)
			weapon = GetComponent<Weapon> ();
		if (!sound)
			sound = GetComponent<SoundController> ();
		if (!seeds)
			seeds = GetComponent<SeedCollector> ();
		if (!animQueue)
			animQueue = GetComponent<AnimationQueue> ();

		// An intro scene instance disables the view, so this object sends no updates.
		if (IntroScene.instance && photonView)
		{
			photonView.enabled = false;
		}

		UpdateHealthMaterial ();

		Startup ();

		oldPosition = transform.position;

		// With no anchor assigned, a child 0.25 above the pivot is created for the health bar.
		if (!healthBarAnchor) {
			GameObject anchor = new GameObject();
			anchor.name = "health bar anchor";
			anchor.transform.position = transform.position + new Vector3(0, 0.25f, 0);
			anchor.transform.parent = transform;
			healthBarAnchor = anchor.transform;
		}
	}

	/// <summary>
	/// True offline, when there is no view, when the view is owned here, and for scene views when
	/// this client is master. Applying damage, resolving last chance and dropping loot all check
	/// it.
	/// </summary>
	internal bool isMyNetworkObject
	{
		get
		{
			return !NetworkManager.connected || !photonView || photonView.isMine || (photonView.isSceneView && NetworkManager.isMaster);
		}
	}

	internal Stats following;
	internal List<Stats> followers = new List<Stats>();

	/// <summary>
	/// Skipped in edit mode and while time is stopped. The timers and visuals run for every copy,
	/// but the code then returns for dead objects, an ended level or paused AI before effect expiry
	/// and bliss logic.
	/// </summary>
	private void Update()
	{
		if (!Application.isPlaying)
			return;

		if (NetworkManager.timeScale == 0)
			return;

		// The effect budget falls by 0.1 per frame and never drops below zero.
		if (effectsPerformanceCount > 0)
			effectsPerformanceCount = Mathf.Clamp(effectsPerformanceCount - 0.1f, 0, effectsPerformanceCount);

		if (speakingTime > 0)
			speakingTime = Mathf.Clamp(speakingTime - Time.deltaTime, 0, speakingTime);

		if (showSpeakingTime > 0)
			showSpeakingTime -= Time.deltaTime;

		// Only the owner resolves the window: it explodes if health is still at zero after
		// lastChanceDuration, or it closes the window once health is above half or
		// lastChanceResetTime has passed.
		if (isMyNetworkObject && lastChanceRepair && usedLastChance)
		{
			if (_health <= 0 && NetworkManager.time - lastChanceTime > lastChanceDuration)
			{
				//die die die!
				Explode();
			}
			else if (_health > (maxHealth / 2) || NetworkManager.time - lastChanceTime > lastChanceResetTime)
			{
				//back to normal!
				usedLastChance = false;
			}
		}

		if (!photonView || photonView.isMine)
		{
			// Once a second passes without heals, revive progress decays by one per second down to
			// zero. Only the owner or an offline copy decays it; other copies receive it from the
			// stream.
			if (reviveProgress > 0 && NetworkManager.time - lastHealTime > 1)
			{
				reviveProgress = Mathf.Clamp01(reviveProgress - (Time.deltaTime));
			}
		}

		StatsUpdate();

		if (burningSound)
		{
			// Burning volume rises as health falls below 75%: (0.75 - ratio) * 1.334 gives about
			// 0.67 at a quarter health and about 1 at zero.
			if (!Level.instance.Ended() && !Level.instance.victoryAchieved && health < maxHealth * 0.75f && healthAssigned)
			{
				burningSound.volume = (0.75f - health / maxHealth) * 1.334f;
				if (!burningSound.isPlaying)
					burningSound.Play();
			}
			else if (burningSound.isPlaying)
				burningSound.Stop();
		}

		//we have gone out of bounds! OOB!
		if (transform.position.y < -20 && gameObject.activeInHierarchy)
		{
			// OnOutOfBounds explodes the object unless a subclass overrides it; inactive objects
			// are skipped.
			Debug.Log(name + " fell out of the world at " + transform.position);
			OnOutOfBounds();
		}

		if (blissBoostedHealing)
		{
			boostHealingDisplayTime -= Time.deltaTime;
			if (boostHealingDisplayTime < 0)
			{
				blissBoostedHealing = false;
				boostHealingDisplayTime = 0;
			}
		}

		if (healing)
		{
			healingDisplayTime -= Time.deltaTime;
			if (healingDisplayTime < 0)
			{
				healing = false;
				healingDisplayTime = 0;
			}
		}

		// Any health below max other than exactly zero restarts the particle and material updates.
		if (health < maxHealth && health != 0)
			undamaged = false;

		if (!undamaged)
		{
			// The damage particles are left alone at exactly zero health, and a dead object uses
			// ratio zero.
			if (damageParticles != null && health != 0) {
				float ratio = health / maxHealth;
				if (dead)
					ratio = 0;
				if (ratio != lastRatio) {
					foreach (ParticleDamageSystem pds in damageParticles) {
						// Each system has its own threshold and is off above it. Below the
						// threshold, the ratio is rescaled to 0..1 within the threshold and the
						// global curves scale the saved baselines: threshold 0.5 and ratio 0.25
						// evaluate the curves at 0.5.
						if (ratio > pds.threshold) {
							pds.system.enableEmission = false;
						} else {
							float localValue = ratio / pds.threshold;
							float life = pds.damageParticleLifetime * ObjectManager.instance.damageParticleLifetimeCurve.Evaluate (localValue);
							float size = pds.damageParticleSize * ObjectManager.instance.damageParticleSizeCurve.Evaluate (localValue);
							float rate = pds.damageParticleRate * ObjectManager.instance.damageParticleRateCurve.Evaluate (localValue);
							if (life <= 0 || rate <= 0)
								pds.system.enableEmission = false;
							else {
								pds.system.enableEmission = true;
								pds.system.emissionRate = rate;
								pds.system.startLifetime = life;
								pds.system.startSize = size;
							}
						}
					}
					lastRatio = ratio;
				}
			}
			UpdateHealthMaterial ();
			if (health >= maxHealth)
				undamaged = true;
		}

		if (dead)
			return;

		if (Level.instance && Level.instance.Ended())
			return;

		if (AI.pauseAllAI)
			return;

		for (int i=0; i<effects.Length; i++)
		{
			if (effects [i])
			{
				//an effect expired?
				if (NetworkManager.time > effectTimes [i])
					effects [i] = false;
			}
		}

		// Bliss ticks begin after two seconds of network time and then run once every
		// badBlissDamageFrequency seconds.
		if (NetworkManager.time > 2 && NetworkManager.time - lastBlissDamageCheck > ObjectManager.instance.badBlissDamageFrequency)
		{
			lastBlissDamageCheck = NetworkManager.time;
			// A negative boost hurts unless negativeBoost is set. Each tick, the owner takes
			// badBlissDamage as HEAT damage, and every copy shows the bad bliss particles and
			// sound.
			if (!negativeBoost && boostAmount < 0)
			{
				if (isMyNetworkObject)
					Damage (null, ObjectManager.instance.badBlissDamage, DamageType.HEAT);
				if (badBlissSystem && !badBlissSystem.enableEmission)
				{
					badBlissSystem.enableEmission = true;
					if (badBlissSystem.audio)
						badBlissSystem.audio.Play();
				}
			}
			else if (badBlissSystem && badBlissSystem.enableEmission)
			{
				badBlissSystem.enableEmission = false;
				if (badBlissSystem.audio)
					badBlissSystem.audio.Stop();
			}
			// With isBlissHealing, the signed boost decides healing: a negative boost heals when
			// negativeBoost is set, and a positive one heals otherwise. Each heal gives
			// blissHealAmount, no sooner than blissHealTime after the last one and only on a bliss
			// tick. Only the master or an offline game applies it.
			if (isBlissHealing)
			{
				if (negativeBoost && boostAmount < 0)
				{
					if (NetworkManager.time >= nextBlissHeal)
					{
						//next tick of healing
						if (!PhotonNetwork.connected || PhotonNetwork.isMasterClient)
						{
							nextBlissHeal = NetworkManager.time + blissHealTime;
							Heal (blissHealAmount, false);
							if (sound)
								sound.Play("healing");
						}
					}
				}
				else if (!negativeBoost && boostAmount > 0 && NetworkManager.time >= nextBlissHeal)
				{
					if (!PhotonNetwork.connected || PhotonNetwork.isMasterClient)
					{
						//next tick of healing
						nextBlissHeal = NetworkManager.time + blissHealTime;
						Heal (blissHealAmount, false);
						if (sound)
							sound.Play("healing");
					}
				}
			}

			//and our good system is a little opposite here
			if (!negativeBoost && boostAmount > 0)
			{
				// The good bliss particles show for a positive boost when negativeBoost is not
				// set.
				if (goodBlissSystem)
					goodBlissSystem.enableEmission = true;
			}
			else if (goodBlissSystem)
				goodBlissSystem.enableEmission = false;
		}

		//make our attack cursor if we are over this monster unity when we are not the player!
		if (Interaction.instance && Interaction.instance.mouseOverTarget == rigidbody && isEnemy)
		{
			CustomCursor.instance.mode = CustomCursor.CustomCursorMode.ATTACK;
		}
	}

	/// <summary>
	/// There are three cases. A still object snaps to the received position. A moving object far
	/// from its prediction snaps to the extrapolated position. Otherwise the object moves toward
	/// the prediction each frame, and its rotation blends from the pre-packet rotation over one
	/// send interval.
	/// </summary>
	public virtual void UpdatePositionFromNetwork()
	{
		//was there an update?
		if (networkHaveData)
		{
			if (!immobile)
			{
				// The value is at least one second, and anything over two seconds becomes zero. So
				// 0.1 seconds since the last packet gives 1, 1.5 gives 1.5, and 3 gives 0.
				float deltaTime = Mathf.Max(1, NetworkManager.time - networkLastUpdate);
				if (deltaTime > 2)
					deltaTime = 0;

				Vector3 predicted = networkPosition + networkVelocity * deltaTime;

				if (rigidbody && !rigidbody.isKinematic)
				{
					rigidbody.velocity = networkVelocity;
				}

				if (networkVelocity.magnitude < 0.001f)
				{
					oldPosition = networkPosition;
					transform.position = networkPosition;
						
					if (serializeRigidbody)
					{
						transform.rotation = networkRigidbodyRotation;
					}
					else
					{
						transform.rotation = Quaternion.Lerp(transform.rotation, networkRotation, Time.deltaTime);
					}
				}
				else
				{
					// Snaps when the error exceeds sqrt(5) times the speed or 10 units. At speed 2
					// the first limit is about 4.5 units.
					Vector3 error = predicted - transform.position;

					//if the distance between us and the network position is very different from the network velocity, move us more snappily
                    if ((error).sqrMagnitude > (networkVelocity.sqrMagnitude * 5f) || (predicted - transform.position).sqrMagnitude > 100)
                    {
                        oldPosition = networkPosition;
                        transform.position = networkPosition + deltaTime*networkVelocity;

						if (serializeRigidbody)
						{
							transform.rotation = networkRigidbodyRotation;
						}
						else
						{
							transform.rotation = networkRotation;
						}
					}
					else
					{
                        // Moves each second by the gap between the prediction and the pre-packet
                        // position, so the gap is covered over about one second of frames.
                        Vector3 vel = predicted - oldPosition;
                        transform.position += vel * Time.deltaTime;
						if (serializeRigidbody)
						{
							transform.rotation = Quaternion.Lerp(oldRotation, networkRigidbodyRotation, (NetworkManager.time - networkLastUpdate) * PhotonNetwork.sendRateOnSerialize);
						}
						else
						{
							transform.rotation = Quaternion.Lerp(oldRotation, networkRotation, (NetworkManager.time - networkLastUpdate) * PhotonNetwork.sendRateOnSerialize);
						}
					}
				}
			}
		}
	}

	public virtual void OnOutOfBounds() {
		//we need to die!
		Explode ();
	}

	public virtual void StatsUpdate()
	{

	}

	public virtual void Startup()
	{

	}

    public bool isHealthy
	{
		get
		{
			return (health >= maxHealth);
		}
	}

	/// <summary>
	/// Half of max is truncated to an integer, with a minimum of 1. Max 75 gives 37, so health of
	/// 37.5 is not in bad shape.
	/// </summary>
	public bool isInBadShape
	{
		get
		{
            return (health <= (int)Mathf.Max(maxHealth / 2, 1));
		}
	}

	/// <summary>
	/// Spawns s pooled seeds. Each is pushed with x from a random point in the unit circle, y set
	/// to 1 and z at 0, and is announced by view id when connected. One drop sound plays if any
	/// seed spawned.
	/// </summary>
	public void ScatterSeeds(int s)
	{
		for (int i = 0; i < s; i++)
		{
			Vector3 vel = Random.insideUnitCircle;
			vel.y = 1;
			GameObject ob = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.seedObject.gameObject, transform.position, Quaternion.identity);
			ob.rigidbody.isKinematic = false;
			ob.rigidbody.useGravity = true;
			ob.rigidbody.AddForce(40 * vel);
			if (NetworkManager.connected)
			{
				//we scattered seeds! (both full and part seeds)
				PhotonView view = ob.GetComponent<PhotonView>();

				NetworkManager.instance.NetworkScatterSeed(transform.position, vel, view.viewID);
			}
		}

		if (s > 0)
			AudioSource.PlayClipAtPoint(SoundManager.instance.dropSeed, transform.position);
	}

	/// <summary>
	/// Spawns s pickups within a unit circle of the object and reports each one to
	/// GameEventManager. When connected, it sends one batched message with every position and view
	/// id, and a pickup without a view leaves id 0 in its slot.
	/// </summary>
	public void ScatterResources(int s)
	{
		int[] ids = null;
		Vector3[] poses = null;
		if (NetworkManager.connected)
		{
			ids = new int[s];
			poses = new Vector3[s];
		}

		for (int i = 0; i < s; i++)
		{
			Pickup res = ObjectManager.instance.resourcePickup;
			Vector3 spawnPos = transform.position + McTools.OnUnitCircle();
			GameObject ob = RecycleManager.instance.InstantiateGameObject(res.gameObject, spawnPos, Quaternion.identity);
			Pickup pickup = ob.GetComponent<Pickup>();
			GameEventManager.instance.OnSpawnResource(pickup);
			if (NetworkManager.connected)
			{
				PhotonView view = ob.GetComponent<PhotonView>();
				if (view)
					ids[i] = view.viewID;
				poses[i] = spawnPos;
			}
		}

		if (NetworkManager.connected)
			NetworkManager.instance.NetworkScatterResources(poses, ids);
	}

	/// <summary>
	/// Hook that Explode runs before the other behaviours are disabled.
	/// </summary>
	public virtual void OnExplodeStart()
	{
		//do any stuff you need explodey first!
	}

	/// <summary>
	/// Hook that CompleteExplode runs before the explosion effect spawns.
	/// </summary>
	public virtual void OnExplodeFinish()
	{
	}

	/// <summary>
	/// Runs Explode on other clients with the goop view id the owner chose, so every copy's goop
	/// shares that network id.
	/// </summary>
	[RPC]
	public void RPCExplode(int goopViewID)
	{
		Explode(goopViewID);
	}
	
	internal bool dead = false;
	internal int originalLayer;
	/// <summary>
	/// Skips goop, kill logging and loot on death; OnReviveRecycled clears it.
	/// </summary>
	internal bool noKillDeath = false;

	public GameObject explosion;
	public GameObject residualGoop;
	/// <summary>
	/// Spawned inactive at death and activated by CompleteExplode after the kill is logged.
	/// </summary>
	GameObject residualGoopInstance;

	/// <summary>
	/// Runs once per life: dead blocks repeat calls until a revive or recycle clears it.
	/// </summary>
	public void Explode(int goopViewID = 0)
	{
		if (dead)
			return;

		dead = true;

		if (residualGoop)
		{
			// The owner spawns the goop and reads its network id. Other copies spawn it only when
			// the owner's RPC supplied an id.
			if (isMyNetworkObject || goopViewID > 0)
			{
				if (!noKillDeath)
				{
					residualGoopInstance = RecycleManager.instance.InstantiateGameObject(residualGoop, transform.position, transform.rotation, goopViewID);
					if (isMyNetworkObject && NetworkManager.connected)
					{
						PhotonView pv = residualGoopInstance.GetComponent<PhotonView>();
						if (pv)
							goopViewID = pv.viewID;
					}
					// Stays inactive until CompleteExplode, so it appears after the death
					// animation.
					residualGoopInstance.SetActive(false);
					if (noScoreThisTime)
					{
						Stats gStats = residualGoopInstance.GetComponent<Stats>();
						if (gStats)
							gStats.SetNoScore();
						SpewResources res = residualGoopInstance.GetComponent<SpewResources>();
						if (res)
							res.SetNoScore();
					}
				}
			}
		}

		// The owner broadcasts only after spawning the goop, so the RPC carries the goop's id.
		if (isMyNetworkObject && NetworkManager.connected)
		{
			if (photonView)
				photonView.RPC("RPCExplode", PhotonTargets.Others, goopViewID);
		}

		// Non-revivable bodies move to the Default layer, while revivable ones keep their layer.
		if (gameObject && !revivable)
			gameObject.layer = LayerMask.NameToLayer("Default");

		OnExplodeStart();

		if (!noDestroy)
			DisableMonoBehaviours();

		// An active object plays its death animation and finishes after the animation's length, or
		// after 0.1 seconds when there is no AnimationQueue. An inactive object cannot run a
		// coroutine, so it is recycled and reported at once, without loot or explosion.
		if (gameObject.activeInHierarchy)
		{
			//stop navmeshing
			NavMeshAgent agent = GetComponent<NavMeshAgent>();
			if (agent != null && isMyNetworkObject)
				agent.Stop(true);

			//play animation?
			if (animQueue != null)
			{
				animQueue.Play("die");
				if (sound)
					sound.Play("die");
				StartCoroutine(CompleteExplode(animQueue.GetLength("die")));
			}
			else
				StartCoroutine(CompleteExplode(0.1f));
		}
		else
		{
			Consume(true);
			GameEventManager.instance.OnKill(this);
		}
	}

	public virtual void ModifyExplosionEffect(GameObject ob)
	{
		
	}

	public void SetNoScore()
	{
		Debug.Log(name + " SET NO SCORE!");
		noScoreThisTime = true;
	}

	#region Events

	/// <summary>
	/// Finishes the death after the wait: camera shake, explosion effect, messages, kill logging
	/// and goop activation, then the seed and resource drop on the owner. Finally it recycles the
	/// object unless noDestroy is set and reports the kill.
	/// </summary>
	IEnumerator CompleteExplode(float wait)
	{
		yield return new WaitForSeconds(wait);

		CameraShakeManager.instance.DeathShake(maxHealth, transform.position);

		OnExplodeFinish();
		GameObject ob;
		if (explosion == null)
			ob = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.splatterEffects, transform.position, transform.rotation);
		else
			ob = RecycleManager.instance.InstantiateGameObject(explosion, transform.position, transform.rotation);

		if (noScoreThisTime)
		{
			Stats stats = ob.GetComponent<Stats>();
			if (stats)
				stats.SetNoScore();
			SpewResources spew = ob.GetComponent<SpewResources>();
			if (spew)
				spew.SetNoScore();
		}

		ModifyExplosionEffect(ob);

		SendMessage("OnExploded", SendMessageOptions.DontRequireReceiver);
		SendMessage("OnCreatedExplosion", ob, SendMessageOptions.DontRequireReceiver);

		if (Level.instance && isEnemy && !noScoreThisTime && !noKillDeath)
			Level.instance.LogKill(this, residualGoopInstance);

		//uncork our residual goop
		if (residualGoopInstance)
		{
			residualGoopInstance.SetActive(true);
			residualGoopInstance = null;
		}

		if (isMyNetworkObject && !noKillDeath)
		{
			// Seeds: the whole part always drops and the fraction is a chance, plus any seeds the
			// SeedCollector stored. 1.25 gives 1 seed, or 2 a quarter of the time.
			int intSeeds = Mathf.FloorToInt(seedsDropped);
			float fSeeds = seedsDropped - intSeeds;
			if (fSeeds > 0 && Random.value < fSeeds)
				intSeeds++;
			if (seeds)
				intSeeds += seeds.seedStored;
			if (intSeeds > 0)
				ScatterSeeds(intSeeds);

			// Resources follow the same whole-plus-chance rule, without a stored count.
			int intResources = Mathf.FloorToInt(resourceAmount);
			float fResource = resourceAmount - intResources;
			if (fResource > 0 && Random.value < fResource)
				intResources++;
			if (intResources > 0)
				ScatterResources(intResources);

			// A connected owner waits one send interval before recycling, so the object lasts that
			// much longer after the scatter messages.
			if (NetworkManager.connected)
				yield return new WaitForSeconds(1f / PhotonNetwork.sendRate);
		}


		if (!noDestroy)
			Consume(true);

		GameEventManager.instance.OnKill(this);
	}

	bool quitting = false;

	void OnApplicationQuit()
	{
		quitting = true;
	}

	/// <summary>
	/// Follower cleanup and the subclass hook are skipped while quitting, in edit mode and during
	/// level loads.
	/// </summary>
	void OnDestroy()
	{
		if (!quitting && Application.isPlaying && !Application.isLoadingLevel)
		{
			Unfollow();
			OnDestroyStats();
		}
	}
	#endregion

	public virtual void OnDestroyStats()
	{
		
	}

	#region stats UI

	public Texture2D healthIcon;
	public Texture2D healthIconBackground;
	/// <summary>
	/// Time the bar was last hidden. The width and height curves are evaluated at the time since
	/// then, so the bar scales in when it reappears.
	/// </summary>
	float lastHiddenTime = 0;

	public virtual void AlwaysGUIStuff()
	{ 
	
	}

	public virtual void GUIStuff()
	{

	}
	#endregion

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.black;
		Vector3 pos = transform.position;
		pos.y = 0;
		Gizmos.DrawWireSphere(pos, monsterSize);
	}

	void OnDrawGizmos()
	{
		if (NetworkManager.connected && !isMyNetworkObject)
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawSphere(networkPosition, 0.5f);
			Gizmos.color = Color.cyan;
			Gizmos.DrawCube(networkPosition + networkVelocity, 0.5f * Vector3.one);
		}
	}

	public bool isBlissHealing = false;

	float healthDeltaTime = 0;
	float lastHealthDrawTime = 0;

	/// <summary>
	/// State of the bar-and-icon switch: which direction is running and how far along it is,
	/// measured in seconds of draw time.
	/// </summary>
	bool bar2IconTransition = false;
	bool icon2BarTransition = false;
	float transitionPoint = 0;
	public Transform healthBarAnchor;
	public bool showHealthBarAtFull = false;

	Collider[] colliders;

    public bool isEnemy = true;
	internal Color iconColour = Color.white;

    internal Renderer[] renderers = new Renderer[0];

	public void DrawHealthBar()
	{
		DrawHealthBar (false);
	}

    /// <summary>
    /// Starting at -10 evaluates the enemy glow curve ten or more seconds past its start until
    /// MakeIconGlow records a time.
    /// </summary>
    float enemyIconGlowStart = -10;

    public void MakeIconGlow()
    {
        enemyIconGlowStart = NetworkManager.time;
    }

    /// <summary>
    /// A boss bar is drawn by GameGUIManager, and the world-space bar is skipped for it.
    /// </summary>
    public bool isBossHealthBar = false;
    float lastBossHiddenTime = 0;
	public bool fadeHealthBar = true;

	public GameObject reviveEffect;

	/// <summary>
	/// drawIfDying picks the group that draws: true draws only objects in their last-chance window,
	/// and false draws only the rest, so a caller can draw the two groups in separate calls.
	/// </summary>
	public void DrawHealthBar(bool drawIfDying)
	{
		if (lastChanceRepair && usedLastChance)
		{
			if (!drawIfDying)
				return;
		}
		else if (drawIfDying)
			return;

		if (isBossHealthBar && !dead && !Level.instance.Ended())
		{
			// The boss bar's reveal time starts on the first frame it is shown and resets on every
			// frame it is hidden.
			if (lastBossHiddenTime == 0)
				lastBossHiddenTime = NetworkManager.time;
			GameGUIManager.instance.DrawBossHealthBar(healthIconBackground, this, NetworkManager.time - lastBossHiddenTime);
		}
		else
		{
			lastBossHiddenTime = NetworkManager.time;
		}

		Rect r;

		if (dead && revivable && !Level.instance.Ended())
		{
			r = McTools.WorldToGUIRect(transform.position, 200 * XGUI.gscale, 30 * XGUI.gscale);

			GUI.color = Color.white;
			Texture2D icon = reviveIcon;
			// The revive icon sits above the object at its texture size, with a progress bar below
			// it that has a 2-pixel black border and is filled to reviveProgress.
			r = McTools.WorldToGUIRectAnchored(transform.position, icon.width, icon.height, AnchorPosition.Above);
			if (reviveProgress > 0)
			{
				Rect progR = new Rect(0, 0, r.width, 8 * XGUI.gscale);
				progR.x = r.center.x - r.width / 2f;
				progR.y = r.yMax + progR.height;
				float originalWidth = progR.width;

				float progressWidth = originalWidth * reviveProgress;

				GUI.color = Color.black;
				Rect backR = progR;
				backR.width = originalWidth + 4;
				backR.height += 4;
				backR.x -= 2;
				backR.y -= 2;
				GUI.DrawTexture(backR, ObjectManager.instance.growBar);

				if (progressWidth > 0)
				{
					progR.width = progressWidth;
					GUI.color = GameGUIManager.instance.healthGoodColour;
					GUI.DrawTexture(progR, ObjectManager.instance.growBar);
				}

				GUI.color = Color.white;
			}

			r.y -= GameGUIManager.instance.bounceForAttention.Evaluate(NetworkManager.time) * r.height;

			GUI.DrawTexture(r, icon);
		}

		// Time since the most recent hit or heal, whichever came later.
		float timeLastChanged = NetworkManager.time - lastDamageTime;
		float healTime = NetworkManager.time - lastHealTime;
		if (healTime < timeLastChanged)
			timeLastChanged = healTime;

        // While speaking, timeLastChanged is at most 4 - showSpeakingTime, so the bar stays
        // visible and fades out over the two seconds after the clip.
        if (speakingTime > 0)
            showSpeakingTime = speakingTime + 2;

        if (showSpeakingTime > 0)
            timeLastChanged = Mathf.Min(timeLastChanged, 4 - showSpeakingTime);

        if (showSpeakingTime <= 0 && !showHealthBarAtFull)
        {
            // The bar hides when health is full, when the object is dead, or when it has faded
            // after four seconds, unless a voice is speaking or showHealthBarAtFull is set. Hiding
            // resets the transition state and the hidden time.
            if (health >= maxHealth || dead || (fadeHealthBar && timeLastChanged > 4))
            {
                lastHiddenTime = NetworkManager.time;
                transitionPoint = 0;
                bar2IconTransition = false;
                icon2BarTransition = false;
                return;
            }
        }
		//what faded alpha to use?
		float alpha = 1;
		float timeSinceHidden = NetworkManager.time - lastHiddenTime;

		// Alpha fades linearly from 1 at 1.5 seconds to 0 at 4 seconds; 2.75 seconds gives 0.5.
		if (fadeHealthBar && timeLastChanged > 1.5f)
			alpha = (4 - timeLastChanged) / 2.5f;

		Vector3 barPos = healthBarAnchor ? healthBarAnchor.position : transform.position + new Vector3 (0, 1, 0);
		if (lastHealthDrawTime == 0)
			lastHealthDrawTime = NetworkManager.time;
		healthDeltaTime = NetworkManager.time - lastHealthDrawTime;
		lastHealthDrawTime = NetworkManager.time;

		// Bar thickness is 4 * gscale * monsterSize pixels, clamped to 3..16; gscale 1 and size 2
		// give 8.
		int barSize = Mathf.FloorToInt (XGUI.gscale * 4 * monsterSize);
		//aim for a 3 height bar + something like: 3 pixels extra padding on each side (temp hack) 5 + 3 +3 = 11
		if (barSize < 3)
			barSize = 3;
		if (barSize > 16)
			barSize = 16;
		float h = Mathf.Clamp (monsterSize, 0.5f, 2f);
		r = McTools.WorldToGUIRect (barPos, XGUI.gscale * 64 * h, XGUI.gscale * 64 * h, AnchorPosition.Above);
		float multiplyWidth = ObjectManager.instance.healthBarScaleCurveX.Evaluate (timeSinceHidden);
		float multiplyHeight = ObjectManager.instance.healthBarScaleCurveY.Evaluate (timeSinceHidden);
		float barScale = 0, iconScale = 0;

		float iconYMin = 0;
		float yMax = Screen.height;

		// When the bar's rect falls off screen, the anchored rect is used and the icon takes over.
		// A bar-to-icon switch already running keeps advancing, while an icon-to-bar switch counts
		// back down and flips to bar-to-icon when it reaches zero or its full length.
		if (r.x > Screen.width - r.width ||  r.x < 0 || r.y < iconYMin || r.y > yMax - r.height)
		{
			if (healthIcon)
			{
				r = McTools.WorldToGUIRectAnchored (barPos, XGUI.gscale * 64 * h, XGUI.gscale * 64 * h, AnchorPosition.Above);
				iconScale = 1;
				if (icon2BarTransition)
				{
					if (transitionPoint >= GameGUIManager.instance.icon2BarLength)
					{
						icon2BarTransition = false;
						bar2IconTransition = true;
						transitionPoint = 0;
					}
					else if (transitionPoint > 0)
					{
						transitionPoint -= healthDeltaTime;
					}
					else
					{
						icon2BarTransition = false;
						bar2IconTransition = true;
						transitionPoint = GameGUIManager.instance.bar2IconLength;
					}
				}
				else
				{
					if (bar2IconTransition)
					{
						transitionPoint += healthDeltaTime;
					}
					else
					{
						bar2IconTransition = true;
						transitionPoint = GameGUIManager.instance.bar2IconLength;
					}
				}
			}
		}
		else
		{
			// Mirror of the off-screen case: on screen, the bar takes over and a running
			// bar-to-icon switch is wound back.
			barScale = 1;
			if (bar2IconTransition)
			{
				if (transitionPoint >= GameGUIManager.instance.bar2IconLength)
				{
					icon2BarTransition = true;
					bar2IconTransition = false;
					transitionPoint = 0;
				}
				else if (transitionPoint > 0)
				{
					transitionPoint -= healthDeltaTime;
				}
				else
				{
					icon2BarTransition = true;
					bar2IconTransition = false;
					transitionPoint = GameGUIManager.instance.icon2BarLength;
				}
			}
			else
			{
				if (icon2BarTransition)
				{
					transitionPoint += healthDeltaTime;
				}
				else
				{
					icon2BarTransition = true;
					transitionPoint = GameGUIManager.instance.bar2IconLength;
				}
			}
		}

		// The active transition replaces both scales with the GUI manager's curves evaluated at
		// transitionPoint.
		if (icon2BarTransition)
		{
			barScale = GameGUIManager.instance.icon2BarBarScale.Evaluate(transitionPoint);
			iconScale = GameGUIManager.instance.icon2BarIconScale.Evaluate(transitionPoint);
		}
		else if (bar2IconTransition)
		{
			barScale = GameGUIManager.instance.bar2IconBarScale.Evaluate(transitionPoint);
			iconScale = GameGUIManager.instance.bar2IconIconScale.Evaluate(transitionPoint);
		}

		// The icon is drawn first, then the bar, unless this is a boss whose bar is drawn
		// elsewhere.
		_DrawHealthIcon (r, iconScale, multiplyWidth);
		if (!isBossHealthBar)
			_DrawHealthBar (r, barScale, multiplyWidth, multiplyHeight, barSize, alpha);

		if (speakingTime > 0)
		{
			Rect r2 = new Rect(r.x + r.width + 16 * XGUI.gscale, r.y + r.height / 2 - 16 * XGUI.gscale, 32 * XGUI.gscale, 32 * XGUI.gscale);
			GUI.DrawTexture(r2, ObjectManager.instance.turretSpeaking);
		}  
	}

	/// <summary>
	/// Draws a black backing, then the fill in a colour set by bliss healing, enemy or friendly,
	/// then the recent chunk next to the fill, all scaled around the bar's centre. The GUI matrix
	/// is restored at the end.
	/// </summary>
	public virtual void _DrawHealthBar(Rect r, float barScale, float scaleX, float scaleY, float height, float alpha)
	{
		if (barScale > 0f && scaleX > 0 && scaleY > 0)
		{
			Rect origR = r;

			// The bar is a horizontal strip of the given height, centred vertically in the
			// icon-sized rect.
			r.y += (r.height - height) / 2;
			r.height = height;

			Matrix4x4 matrix = GUI.matrix;
			GUIUtility.ScaleAroundPivot(new Vector2(scaleX * barScale, scaleY * barScale), r.center);

            DrawGlow(origR, false);

			float w = r.width;
			float curD = health;
			float maxV = maxHealth;
			if (curD > maxV)
				curD = maxV;
			// Fill width is proportional to health capped at max: 30 of 120 on a 64-pixel bar
			// gives 16.
			float newWidth = w * curD / maxV;
			r.width = newWidth;

			Color colour;

			if (isBlissHealing)
				colour = GameGUIManager.instance.blissHealthBarColour;
			else if (isEnemy)
				colour = GameGUIManager.instance.enemyHealthBarColour;
			else
				colour = GameGUIManager.instance.friendlyHealthBarColour;

            float finalAlpha = alpha;
            // Below max / 2.2 (about 45%), the fill alpha pulses between half and full, since (sin
            // + 3) / 4 spans 0.5 to 1.
            if (curD < (maxV / 2.2f))
				finalAlpha = finalAlpha * (Mathf.Sin ((NetworkManager.time - lastDamageTime) * 8) + 3) / 4;


            if (usedLastChance && NetworkManager.time - lastChanceTime < lastChanceDuration)
                alpha = (1 + Mathf.Sin((NetworkManager.time - lastChanceTime) * 16)) / 2;

			colour.a = finalAlpha;

			r.width = w;

			Rect r2 = r;

			// Friendly bars get a backing two pixels larger on every side.
			if (!isEnemy)
			{
				r2.width = w + 4;
				r2.x -= 2;
				r2.height = r2.height + 4;
				r2.y -= 2;
			}

			// The bliss boost or need-bliss marker is scaled to 1.2 times the backing height and
			// placed past the backing's right end, centred vertically.
			if (blissBoostedHealing)
			{
				Rect bliss = XGUI.GScale(ObjectManager.instance.blissBoostRect);
				float blissScale = r2.height * 1.2f / bliss.height;
				bliss.height *= blissScale ;
				bliss.width *= blissScale ;
				bliss.x = bliss.x * blissScale + r2.x + r2.width;
				bliss.y = bliss.y * blissScale + r2.y + r2.height / 2 - bliss.height / 2;
				GUI.color = ObjectManager.instance.blissBoostedColour;
				GUI.DrawTexture(bliss, ObjectManager.instance.blissBoosted);
			}
			else if (isBlissHealing)
			{
				Rect help = XGUI.GScale(ObjectManager.instance.needBlissToHealRect);
				float helpScale = r2.height * 1.2f / help.height;
				help.height *= helpScale;
				help.width *= helpScale;
				help.x = help.x * helpScale + r2.x + r2.width;
				help.y = help.y * helpScale + r2.y + r2.height / 2 - help.height / 2;
				GUI.color = ObjectManager.instance.needBlissToHealColour;
				GUI.DrawTexture(help, ObjectManager.instance.needBlissToHeal);
			}
			
			GUI.color = new Color (0f, 0f, 0f, alpha);
			GUI.DrawTexture (r2, ObjectManager.instance.healthBar);

			r.width = newWidth;
			GUI.color = colour;
			GUI.DrawTexture (r, ObjectManager.instance.healthBar);

			float lastChangeTime = Mathf.Max(lastHealTime, lastDamageTime);
			float timeSinceDamaged = NetworkManager.time - lastChangeTime;
			// For damageChunkDuration after the last hit or heal, the chunk is drawn from the end
			// of the fill, with a width equal to its share of max, so a heal chunk has a negative
			// width.
			if (timeSinceDamaged < damageChunkDuration)
			{
				float chunkAlpha = (1 - (timeSinceDamaged - damageChunkDuration)) / damageChunkDuration;

				if (isBlissHealing)
				{
					if (damageChunkAmount < 0)
						colour = GameGUIManager.instance.blissHealthBarHealColour;
				}
				else if (isEnemy)
				{
					colour = GameGUIManager.instance.enemyHealthBarDamageColour;
					if (damageChunkAmount < 0)
						colour = GameGUIManager.instance.enemyHealthBarHealColour;
				}
				else
				{
					colour = GameGUIManager.instance.friendlyHealthBarDamageColour;
					if (damageChunkAmount < 0)
						colour = GameGUIManager.instance.friendlyHealthBarHealColour;
				}
				colour.a = chunkAlpha;
				GUI.color = colour;
				Rect chunkRect = r;
				// A chunk of 30 out of 120 on a 64-pixel bar is 16 pixels wide.
				chunkRect.width = w * damageChunkAmount / maxHealth;
				chunkRect.x += r.width;

				GUI.DrawTexture(chunkRect, ObjectManager.instance.healthBar);
				GUI.color = Color.white;
			}

			GUI.matrix = matrix;
		}
	}

    /// <summary>
    /// Draws the glow texture at three times the rect's size, centred on it, in the friendly damage
    /// colour with alpha from the glow curve. The bar's call (iconGlow false) draws only during a
    /// last-chance window. Enemies take the curve time from MakeIconGlow, and everything else takes
    /// it from the last hit.
    /// </summary>
    private void DrawGlow(Rect iconr, bool iconGlow)
    {
        float iconGlowAlpha = 0;

        float healthAlphaThreshold = NetworkManager.time - lastDamageTime;

        if (lastChanceRepair && usedLastChance)
        {
            if (health / maxHealth < healthAlphaThreshold)
                healthAlphaThreshold = 0.2f;
        }
        else if (!iconGlow)
            return;

        if (isEnemy)
            iconGlowAlpha = GameGUIManager.instance.healthIconDamageGlowAlpha.Evaluate(NetworkManager.time - enemyIconGlowStart);
        else
            iconGlowAlpha = GameGUIManager.instance.healthIconDamageGlowAlpha.Evaluate(healthAlphaThreshold);

        if (iconGlowAlpha > 0)
        {
            Color original = GameGUIManager.instance.friendlyHealthBarDamageColour;
            original.a = iconGlowAlpha;
            GUI.color = original;

            Rect ir = iconr;
            ir.width = ir.width * 3;
            ir.height = ir.height * 3;
            ir.center = iconr.center;

            GUI.DrawTexture(ir, GameGUIManager.instance.iconDamageBackground);
        }
    }

	/// <summary>
	/// Draws the icon background whole, then tints the part above the health fraction with the
	/// matching slice of the icon texture; a recent chunk is drawn as another slice. The GUI matrix
	/// is restored at the end.
	/// </summary>
	public virtual void _DrawHealthIcon(Rect r, float iconScale, float s)
	{
		if (healthIcon && iconScale > 0 && s > 0)
		{
			Matrix4x4 matrix = GUI.matrix;

			float curD = health;
			float maxV = maxHealth;
			if (curD > maxV)
				curD = maxV;

			Rect origR = r;

			float iconTransitionTime = NetworkManager.time - lastDamageTime;

			float iconDamageScale = 1;
			// A friendly icon pops on a hit through the damage scale curve and is scaled around
			// its centre; enemy icons stay at their size.
			if (!isEnemy)
			{
				iconDamageScale = GameGUIManager.instance.healthIconDamageScale.Evaluate(iconTransitionTime);

				GUIUtility.ScaleAroundPivot(new Vector2(iconScale * s * iconDamageScale, iconScale * s * iconDamageScale), origR.center);
			}

			if (lastChanceRepair && usedLastChance)
			{
				if (health / maxHealth < iconTransitionTime)
					iconTransitionTime = 0.2f;
			}

            DrawGlow(r, true);

			Color col;
			Color baseIconCol = Color.white;
			if (this is Player)
			{
				baseIconCol = ((this as Player).skinColour);
			}

			// Bad below a third of max, medium below two thirds, good otherwise.
			if (curD < maxV * 0.33f)
				col = GameGUIManager.instance.healthBadColour;
			else if (curD < maxV * 0.66f)
				col = GameGUIManager.instance.healthMediumColour;
			else
				col = GameGUIManager.instance.healthGoodColour;

            float lastChanceAlpha = 1;
            // During last chance the whole icon blinks: (1 + sin(16 t)) / 2 cycles from 0 to 1
            // about 2.5 times a second.
            if (usedLastChance)
                lastChanceAlpha = (1 + Mathf.Sin((NetworkManager.time - lastChanceTime) * 16)) / 2;

			baseIconCol.a *= lastChanceAlpha;
			GUI.color = baseIconCol;
			origR.height = origR.width * healthIcon.height / healthIcon.width;
			GUI.DrawTexture (origR, healthIconBackground);

			if (curD < maxV)
			{
				float alpha = col.a;
				if (health < (maxHealth / 2.2f) && !isEnemy)
					alpha = alpha * (Mathf.Sin ((NetworkManager.time - lastDamageTime) * 8) + 3) / 4;

                alpha *= lastChanceAlpha;

				col.a = alpha;

				if (!Application.isPlaying)
				{
					curD = maxV;
				}

				GUI.color = col;
				// The tinted rect is the top (1 - health ratio) of the icon, and the texture slice
				// starts at the health fraction, so at 25% health the top 75% is tinted.
				origR.height = origR.height * (1 - curD / maxV);
                Rect texRect = new Rect(0, curD / maxV, 1, 1 - curD / maxV);
				GUI.DrawTextureWithTexCoords (origR, healthIcon, texRect, true);

				float lc = Mathf.Max(lastHealTime, lastDamageTime);
				float tod = NetworkManager.time - lc;
				if (tod < damageChunkDuration)
				{
					float ca = (1 - (tod - damageChunkDuration)) / damageChunkDuration;

					Color c2;

					if (isEnemy)
					{
						c2 = GameGUIManager.instance.enemyHealthBarDamageColour;
						if (damageChunkAmount < 0)
							c2 = GameGUIManager.instance.enemyHealthBarHealColour;
					}
					else
					{
						c2 = GameGUIManager.instance.friendlyHealthBarDamageColour;
						if (damageChunkAmount < 0)
							c2 = GameGUIManager.instance.friendlyHealthBarHealColour;
					}

					c2.a = ca;
					GUI.color = c2;
					Rect chunkRect = r;
					chunkRect.height = damageChunkAmount / maxHealth * chunkRect.height;
					if (damageChunkAmount < 0)
					{
						chunkRect.height = -chunkRect.height;
						chunkRect.y += origR.height; //add full height as we are at the bottom of the ship and drawing up
                        texRect = new Rect(0, curD / maxV - damageChunkAmount / maxHealth, 1, damageChunkAmount / maxHealth);
					}
					else
					{
						// A damage chunk covers the band just above the current health line, sized
						// by the chunk's share of max, and uses the matching texture slice.
						chunkRect.y += origR.height - chunkRect.height; // remove chunk height as we are at the bottom of the ship and drawing down
                        texRect = new Rect(0, curD / maxV, 1, damageChunkAmount / maxHealth);
					}
					
                    GUI.DrawTextureWithTexCoords(chunkRect, healthIcon, texRect, true);

					GUI.color = Color.white;
				}
			}

			GUI.matrix = matrix;
		}
	}

	/// <summary>
	/// Registers with the leader and records it. Unfollow, called on destroy and on recycling,
	/// removes this object from the leader's list.
	/// </summary>
	public void Follow(Stats s)
	{
		s.AddFollower(this);
		following = s;
	}

	public void Unfollow()
	{
		if (following)
			following.RemoveFollower(this);
	}

	public virtual void AddFollower(Stats follower)
	{
		followers.Add(follower);
	}

	public virtual void RemoveFollower(Stats follower)
	{
		followers.Remove(follower);
	}

	/// <summary>
	/// Behaviours switched off by Explode; OnReviveRecycled re-enables every entry that still
	/// exists.
	/// </summary>
	List<MonoBehaviour> disabledBehaviours = new List<MonoBehaviour> ();
	void DisableMonoBehaviours()
	{
		//explode should disable monobehaviours dont you think - thats how we stop the object from moving around after it has "dies"!
		MonoBehaviour[] comps = GetComponents<MonoBehaviour> ();
		foreach (MonoBehaviour mb in comps)
		{
			// This component and the AnimationQueue stay enabled, so the death animation and
			// CompleteExplode can still run.
			if (mb != this && mb != animQueue)
			{
				mb.enabled = false;
				disabledBehaviours.Add(mb);
			}
		}
	}


	public void Consume()
	{
		Consume (false);
	}

	/// <summary>
	/// The death paths in Explode and CompleteExplode pass true.
	/// </summary>
	public void Consume(bool skipNetwork)
	{
		RecycleManager.instance.Recycle(gameObject, skipNetwork);
	}

	/// <summary>
	/// No clamping: values above max or below zero are stored as given.
	/// </summary>
	public void SetHealth(float f)
	{
		healthAssigned = true;
		_health = f;
	}

	/// <summary>
	/// Brings a recycled or revived instance back to a fresh life. It re-enables the disabled
	/// behaviours, clears effects, restores the layer, clears dead and sets starting health, then
	/// runs Startup and the AI hook.
	/// </summary>
	public void OnReviveRecycled()
	{
		//a revive or new instance of me
		gameObject.SetActive (true);
		foreach (MonoBehaviour mb in disabledBehaviours)
		{
			if (mb)
				mb.enabled = true;
		}

		ResetDamageParticles ();
		for (int i=0; i<effects.Length; i++)
		{
			if (effects [i])
			{
				effects [i] = false;
				effectTimes [i] = 0;
			}
		}

		gameObject.layer = originalLayer;

		dead = false;

		noKillDeath = false;

		_health = maxHealth * startingHealthPercentage / 100;
		healthAssigned = true;

		UpdateHealthMaterial ();
		
		Startup ();

		//down into lowers in each custom class:
		AIOnReviveRecycled ();
	}

	/// <summary>
	/// Clears per-life state before pooling, so the next spawn starts without old network data,
	/// damage forwarding, last-chance state, score suppression or complaint cooldowns. dead is
	/// cleared later by OnReviveRecycled.
	/// </summary>
	public void OnRecycling()
	{
		networkHaveData = false;
		passOnDamage = null;

		usedLastChance = false;

		healthAssigned = false;
		healthWasAssigned = false;

		noScoreThisTime = false;

		ResetDamageParticles ();

		if (sound)
			sound.Stop ();

		Unfollow ();

		AIOnRecycling ();

		if (sortedDamageComplaints != null)
		{
			for (int i = 0; i < sortedDamageComplaints.Count; i++)
				sortedDamageComplaints[i].lastTriggered = 0;
		}
	}

	public virtual void AIOnReviveRecycled()
	{
	}

	public virtual void AIOnRecycling()
	{

	}

	/// <summary>
	/// Returns the index in a lazily cached list of child colliders, or -1. GetCollider reverses
	/// the lookup, and indices match only while the hierarchy's collider order is the same.
	/// </summary>
	public int GetColliderIndex(Collider c)
	{
		if (colliders == null)
			colliders = GetComponentsInChildren<Collider>();
		for (int i=0; i<colliders.Length; i++)
		{
			if (colliders[i] == c)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Negative or out-of-range indices return null.
	/// </summary>
	public Collider GetCollider(int index)
	{
		if (colliders == null)
			colliders = GetComponentsInChildren<Collider>();
		if (index < 0)
			return null;
		if (index >= colliders.Length)
			return null;
		return colliders[index];
	}

	/// <summary>
	/// Unless the level has ended, brings the object back at a quarter of max health, tells the
	/// other copies, restores the layer and plays the effect. Other copies revive through RPCRevive
	/// without setting health, which arrives through serialization.
	/// </summary>
	public void Revive()
	{
		if (!Level.instance.Ended())
		{
			dead = false;
			SetHealth(maxHealth / 4f);

			if (NetworkManager.connected)
				photonView.RPC("RPCRevive", PhotonTargets.Others);

			gameObject.layer = originalLayer;

			if (reviveEffect)
				RecycleManager.instance.InstantiateGameObject(reviveEffect, transform.position, transform.rotation);

			StatsRevive();
		}
	}

	/// <summary>
	/// When the level has ended, Revive does nothing, but health is still set to max.
	/// </summary>
	public void ReviveFull()
	{
		Revive();
		SetHealth(maxHealth);
	}

	public virtual void StatsRevive()
	{ 
		//do something with a revive event!
	}

	#region From Monobit

	/// <summary>
	/// Receiving side of Revive: clears dead, plays the effect, restores the layer and runs the
	/// subclass hook, leaving health to serialization.
	/// </summary>
	[RPC]
	public void RPCRevive()
	{
		dead = false;

		if (reviveEffect)
			RecycleManager.instance.InstantiateGameObject(reviveEffect, transform.position, transform.rotation);

		gameObject.layer = originalLayer;

		StatsRevive();
	}

	#endregion
}
