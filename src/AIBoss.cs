/*
 * A two-phase boss built on AISoldier. It starts with weapon1, controller1 and their triggers,
 * colliders and renderers enabled. When damage drops health below transitionHealthLevel of
 * maxHealth, it plays a "transform" clip and swaps to the second set. ResetBoss sets up phase one
 * and, on the master, spawns a turret at each attachment, telling other clients through
 * RPCAttachTurret. AIUpdateFrame on the master wakes the turrets and regrows dead ones. Clients
 * follow the transform through RPCStartTransform and RPCEndTransform, and late joiners receive
 * turrets and transform state from StatsOnSendNetworkState.
 */
using UnityEngine;
using System.Collections;

public class AIBoss: AISoldier {
	public Weapon weapon1;
	public Weapon weapon2;

	public AnimationQueue controller1;
	public AnimationQueue controller2;
	public Collider[] autoAttackTriggers1;
	public Collider[] autoAttackTriggers2;
	public Collider[] weapon1Colliders;
	public Collider[] weapon2Colliders;
	public Renderer[] weapon1Renderers;
	public Renderer[] weapon2Renderers;

	public SoundController weaponSound;

	public GameObject turretPrefab;
	public Transform[] turretAttachments;
	/// <summary>
	/// One slot per turretAttachments entry, holding the turret instance made for that attachment,
	/// or null.
	/// </summary>
	GameObject[] turrets;
	/// <summary>
	/// Values above 0.01 replace revengeForgetTime in Startup; 0 keeps the inherited value.
	/// </summary>
	public float	overrideRevengeTimer	=	0.0f;
	/// <summary>
	/// Fraction of maxHealth. With maxHealth 1000 and 0.5, the boss transforms on the first hit
	/// that leaves health below 500.
	/// </summary>
	public float     transitionHealthLevel   =   0.5f;

	/// <summary>
	/// Set in OnDamaged so the transform runs once per life, and cleared by ResetBoss;
	/// StatsOnSendNetworkState reads it to decide whether a joining player needs RPCEndTransform.
	/// </summary>
	bool	transformed	=	false;




	//////////////////////////// INVULNERABLE DIALOGUE

	int		invulnerableDialogueCounter	=	0;
	float	lastInvulnerableDialogueTimer;	//	just to make sure the dialogue doesn't play back to back while under heavy attack
	public float TIME_BETWEEN_INVUL_DIALOGUE = 30f;
	/// <summary>
	/// Activated in array order, one entry per qualifying hit on the invulnerable boss, until
	/// invulnerableDialogueCounter reaches the array length.
	/// </summary>
	public Dialogue[] invulnerableDialogue;


	public GameObject transformEffect;
	public Transform transformEffectLocation;

	public AudioClip transformedClip;

	/// <summary>
	/// Seconds of NetworkManager.time between a turret first being seen missing and RespawnTurret
	/// recreating it.
	/// </summary>
	public float turretRegrowDelay = 30f;

	/// <summary>
	/// Per slot, the time a missing turret was first noticed; 0 means no time recorded yet.
	/// </summary>
	float[] turretDeathTime;
	bool	spawnersActivated	=	false;

	/// <summary>
	/// ResetBoss runs after base.Startup so revengeForgetTime and the inherited setup are in place
	/// before the phase-one state is applied.
	/// </summary>
	public override void Startup() {
		base.Startup();

		if( overrideRevengeTimer > 0.01f )
		{
			revengeForgetTime = overrideRevengeTimer;
		}
		ResetBoss();
	}

	/// <summary>
	/// Only the master recycles turrets here; slots that are null or inactive in the hierarchy are
	/// skipped. The base call comes last, after the turrets are gone.
	/// </summary>
	public override void AIOnRecycling()
	{
		if (NetworkManager.isMaster) {
			if(turrets!=null)
			{
				for (int i=0; i<turrets.Length; i++) {
					if (turrets[i] && turrets[i].gameObject && turrets[i].activeInHierarchy) {
						RecycleManager.instance.Recycle(turrets[i].gameObject);
					}
				}
			}
		}
		base.AIOnRecycling();
	}

	public override void AIOnReviveRecycled()
	{
		ResetBoss();
		base.AIOnReviveRecycled();
	}

	/// <summary>
	/// Puts the boss into phase one: weapon1 and controller1 active, weapon2 and controller2
	/// stopped and disabled, with matching renderers, triggers and colliders, fresh turret slot
	/// arrays and the transformed flag cleared. It runs on every client from Startup and again on
	/// revive.
	/// </summary>
	public void ResetBoss() {
		weapon = weapon1;
		weapon1.StopAttack();
		weapon1.enabled = true;
		weapon2.StopAttack();
		weapon2.enabled = false;
		controller1.Stop();
		controller1.enabled = true;
		animQueue = controller1;
		weapon.animQueue = controller1;
		controller2.Stop();
		controller2.enabled = false;

		for (int i=0; i<weapon1Renderers.Length; i++) {
			weapon1Renderers[i].enabled = true;
		}
		for (int i=0; i<weapon2Renderers.Length; i++) {
			weapon2Renderers[i].enabled = false;
		}


		// New arrays drop any old turret references; AIOnRecycling has already recycled live
		// turrets from a previous life on the master.
		turrets = new GameObject[turretAttachments.Length];
		turretDeathTime = new float[turretAttachments.Length];

		if( NetworkManager.isMaster )
		{
			for (int i=0; i<turretAttachments.Length; i++) {
				// Each new turret starts with its Spawner off and TurretAI disabled, so it stays
				// passive until AIUpdateFrame switches them on.
				GameObject turretClone = RecycleManager.instance.InstantiateGameObject(turretPrefab.gameObject, turretAttachments[i].position, turretAttachments[i].rotation) as GameObject;
				turrets[i] = turretClone;
				Spawner s = turretClone.GetComponent<Spawner>();
				if (s) s.isSpawning = false;
				TurretAI turretAI = turrets[i].GetComponent<TurretAI>();
				if (turretAI) {
					turretAI.enabled = false;
				}
				// Parenting to the attachment makes the turret move with the boss; Stats.immobile
				// is set just below.
				turrets[i].transform.parent = turretAttachments[i];

				Stats s2 = turrets[i].GetComponent<Stats>();
				if (s2) s2.immobile = true;

				// disable the booster
				Booster booster = turretClone.GetComponent<Booster>();
				if( booster )
				{
					booster.Disable();
				}

				//network magic
				if( NetworkManager.connected )
				{
					int viewID = turrets[i].GetComponent<PhotonView>().viewID;
					// The slot index and viewID let each other client create the same networked
					// turret under the same attachment.
					photonView.RPC ("RPCAttachTurret", PhotonTargets.Others, i, viewID);
				}
			}
		}

		for (int i=0; i<autoAttackTriggers1.Length; i++) {
			autoAttackTriggers1[i].enabled = true;
		}
		for (int i=0; i<autoAttackTriggers2.Length; i++) {
			autoAttackTriggers2[i].enabled = false;
		}

		for (int i=0; i<weapon1Colliders.Length; i++) {
			weapon1Colliders[i].enabled = true;
		}
		for (int i=0; i<weapon2Colliders.Length; i++) {
			weapon2Colliders[i].enabled = false;
		}

		spawnersActivated	=	false;

		transformed = false;
	}

	/// <summary>
	/// Forwards to whichever weapon is current, so after the transform remote attacks go to
	/// weapon2.
	/// </summary>
	[RPC]
	void RPCWeaponAttack(Vector3 pos, int viewID, int index, float fastFire) {
		if( weapon )
		{
			weapon.NetworkWeaponAttack(pos, viewID, index, fastFire);
		}
	}

	[RPC]
	public void RPCAttachTurret(int i, int viewID) {

		// Allocates the slot arrays when this RPC arrives before they exist or when they are too
		// short for the attachments.
		if(turrets == null || turrets.Length < turretAttachments.Length)
		{
			turrets	=	new GameObject[turretAttachments.Length];
			turretDeathTime = new float[turretAttachments.Length];
		}

		// Passing the master's viewID makes the local copy use the same PhotonView id as the
		// master's turret.
		GameObject turretClone = RecycleManager.instance.InstantiateGameObject(turretPrefab.gameObject, turretAttachments[i].position, turretAttachments[i].rotation, viewID) as GameObject;
		turrets[i] = turretClone;

		Stats s = turrets[i].GetComponent<Stats>();
		if (s) s.immobile = true;
		turrets[i].transform.parent = turretAttachments[i];

		// disable the booster
		Booster booster = turretClone.GetComponent<Booster>();
		if( booster )
		{
			booster.Disable();
		}
	}

	/// <summary>
	/// base.OnDamaged runs first so health already includes this hit. Example: maxHealth 1000 and
	/// level 0.5, a hit from 520 to 480 starts the transform.
	/// </summary>
	public override void OnDamaged( Transform attacker, float amount ) {
		base.OnDamaged( attacker, amount );
		if (!transformed && health < (maxHealth * transitionHealthLevel)) {
			transformed = true;
			StartTransform();
		}
	}

	/// <summary>
	/// The master-side transform. It tells others, shows weapon2's renderers, disables weapon1 with
	/// its triggers and colliders, and plays the clip, but keeps controller1 as animQueue until
	/// CompleteTransform.
	/// </summary>
	public void StartTransform() {
		if (photonView) {
			photonView.RPC ("RPCStartTransform", PhotonTargets.Others);
		}

		GameObject transformEffectClone = RecycleManager.instance.InstantiateGameObject(transformEffect, transformEffectLocation.position, transformEffectLocation.rotation) as GameObject;

		for (int i=0; i<weapon1Renderers.Length; i++) {
			weapon1Renderers[i].enabled = false;
		}
		for (int i=0; i<weapon2Renderers.Length; i++) {
			weapon2Renderers[i].enabled = true;
		}

		animQueue.SampleFirstFrame("transform");

		weapon1.StopAttack();
		weapon1.enabled = false;
		weapon = weapon2;
		for (int i=0; i<autoAttackTriggers1.Length; i++) {
			autoAttackTriggers1[i].enabled = false;
		}
		for (int i=0; i<weapon1Colliders.Length; i++) {
			weapon1Colliders[i].enabled = false;
		}
		// t is the clip length returned by Play; it sets both the think lock and the coroutine
		// delay.
		float t = animQueue.Play("transform");
		weaponSound.Play("transform");

		StopMovement();

		// With a 2 s clip the AI is locked for 4 s, but CompleteTransform calls Think(0) after 2
		// s, so the lock ends once the transform completes.
		Think(t+t); // don't let any actions interrupt

		Debug.Log("TRANSFORMED!");
		StartCoroutine(CompleteTransform(t));
	}


	/// <summary>
	/// Runs t seconds after StartTransform. It hands animation to controller2 and restarts weapon2.
	/// Phase-two triggers and colliders are only enabled if the boss survived the wait.
	/// </summary>
	IEnumerator CompleteTransform(float t) {
		yield return new WaitForSeconds(t);

		Debug.Log("TRANSFORM COMPLETED!");

		controller1.enabled = false;
		animQueue = controller2;
		weapon.animQueue = controller2;
		controller2.enabled = true;

		weapon.StopAttack();
		weapon.enabled = true;
		Think(0f);

		if (!dead) {
			for (int i=0; i<autoAttackTriggers2.Length; i++) {
				autoAttackTriggers2[i].enabled = true;
			}
			for (int i=0; i<weapon2Colliders.Length; i++) {
				weapon2Colliders[i].enabled = true;
			}
		}

		if (voiceAudio != null && voicePack.enabled ) {
			voiceAudio.volume = defaultVoiceAudioVolume;
			voiceAudio.minDistance  = defaultVoiceAudioMinDistance;
			voiceAudio.clip = transformedClip;
			voiceAudio.Play();
		}

		// Sent only after the wait, so clients switch controllers once the clip has finished.
		if (NetworkManager.connected && photonView) {
			photonView.RPC ("RPCEndTransform", PhotonTargets.Others);
		}
	}

	/// <summary>
	/// Client copy of StartTransform's visible changes. It does not stop movement, set a think lock
	/// or schedule completion; RPCEndTransform finishes the switch.
	/// </summary>
	[RPC]
	void RPCStartTransform() {
		GameObject transformEffectClone = RecycleManager.instance.InstantiateGameObject(transformEffect, transformEffectLocation.position, transformEffectLocation.rotation) as GameObject;

		for (int i=0; i<weapon1Renderers.Length; i++) {
			weapon1Renderers[i].enabled = false;
		}
		for (int i=0; i<weapon2Renderers.Length; i++) {
			weapon2Renderers[i].enabled = true;
		}

		animQueue.SampleFirstFrame("transform");

		weapon1.enabled = false;
		weapon = weapon2;
		for (int i=0; i<autoAttackTriggers1.Length; i++) {
			autoAttackTriggers1[i].enabled = false;
		}
		for (int i=0; i<weapon1Colliders.Length; i++) {
			weapon1Colliders[i].enabled = false;
		}
		animQueue.Play("transform");
		sound.Play("transform");
	}

	/// <summary>
	/// Applies the whole phase-two state in one call, so it works after RPCStartTransform and also
	/// on a late joiner that never got RPCStartTransform.
	/// </summary>
	[RPC]
	void RPCEndTransform() {
		Debug.Log("TRANSFORM COMPLETED!");

		for (int i=0; i<weapon1Renderers.Length; i++) {
			weapon1Renderers[i].enabled = false;
		}
		for (int i=0; i<weapon2Renderers.Length; i++) {
			weapon2Renderers[i].enabled = true;
		}

		weapon1.enabled = false;
		weapon = weapon2;
		for (int i=0; i<autoAttackTriggers1.Length; i++) {
			autoAttackTriggers1[i].enabled = false;
		}
		for (int i=0; i<weapon1Colliders.Length; i++) {
			weapon1Colliders[i].enabled = false;
		}

		controller1.enabled = false;
		animQueue = controller2;
		weapon.animQueue = controller2;
		controller2.enabled = true;
		
		weapon.enabled = true;

		if (voicePack != null && voiceAudio != null && voicePack.enabled ) {
			voiceAudio.volume = defaultVoiceAudioVolume;
			voiceAudio.minDistance  = defaultVoiceAudioMinDistance;
			voiceAudio.clip = transformedClip;
			voicePack.audio.Play();
		}
		
		if (!dead) {
			for (int i=0; i<autoAttackTriggers2.Length; i++) {
				autoAttackTriggers2[i].enabled = true;
			}
			for (int i=0; i<weapon2Colliders.Length; i++) {
				weapon2Colliders[i].enabled = true;
			}
		}
	}

	/// <summary>
	/// On the master once emerging is over, each turret slot is in one of three states: live,
	/// missing with a recorded time, or missing for the first time. Live turrets get their Spawner
	/// and TurretAI switched on during the first pass only.
	/// </summary>
	public override void AIUpdateFrame()
	{
		base.AIUpdateFrame();
		if (NetworkManager.isMaster && !emerging) {
			for (int i=0; i<turrets.Length; i++) {
				if (turrets[i] && turrets[i].gameObject.activeInHierarchy) {
					if (!spawnersActivated)
					{
						Spawner turretSpawner = turrets[i].GetComponent<Spawner>();
						if (turretSpawner) turretSpawner.isSpawning = true;
						TurretAI turretAI = turrets[i].GetComponent<TurretAI>();
						if (turretAI) turretAI.enabled = true;
					}
				}
				else if(turretDeathTime[i]>0.001f)
				{
					// Example: a turret first seen missing at time 100 with delay 30 is regrown on
					// the first frame after time 130, and its slot timer goes back to 0.
					if(NetworkManager.time-turretDeathTime[i]>turretRegrowDelay)
					{
						RespawnTurret(i);
						turretDeathTime[i] = 0;	//reset tured dead timer
					}
				}
				else
				{
					// The first frame a slot is empty only records the time, so the regrow delay
					// counts from when the turret was noticed missing.
					turretDeathTime[i] = NetworkManager.time;
				}
			}

			// After the first pass, later frames only track deaths and regrowth.
			spawnersActivated	=	true;
		}
	}

	/// <summary>
	/// Recreates one turret with the same parenting, immobile flag, booster shutdown and
	/// RPCAttachTurret as ResetBoss. It leaves the Spawner and TurretAI as the prefab sets them.
	/// </summary>
	void RespawnTurret(int i)
	{
		GameObject turretClone = RecycleManager.instance.InstantiateGameObject(turretPrefab.gameObject, turretAttachments[i].position, turretAttachments[i].rotation) as GameObject;
		turrets[i] = turretClone;

		turrets[i].transform.parent = turretAttachments[i];
		
		Stats s = turrets[i].GetComponent<Stats>();
		if (s) s.immobile = true;
		
		// disable the booster
		Booster booster = turretClone.GetComponent<Booster>();
		if( booster )
		{
			booster.Disable();
		}
		
		//network magic
		if( NetworkManager.connected )
		{
			int viewID = turrets[i].GetComponent<PhotonView>().viewID;
			photonView.RPC ("RPCAttachTurret", PhotonTargets.Others, i, viewID);
		}
	}

	/// <summary>
	/// Every live turret that is not already dead explodes along with the boss.
	/// </summary>
	public override void OnExplodeStart() {
		base.OnExplodeStart();
		for (int i=0; i<turrets.Length; i++) {
			if (turrets[i] && turrets[i].gameObject && turrets[i].gameObject.activeInHierarchy) {
				Stats s = turrets[i].GetComponent<Stats>();
				if (s && !s.dead) s.Explode(0);
			}
		}
	}

	/// <summary>
	/// A hit on any weapon1 collider is cut to a third before other handling; for example, 90
	/// becomes 30. The possibly reduced amount also goes to IAmBeingAttackedBy.
	/// </summary>
	public override float Damage(Transform attacker, float amount, Vector3 location, Damageable.DamageType type, Collider colliderHit, Vector3? origin)
	{
		for (int i=0; i<weapon1Colliders.Length; i++) {
			if (weapon1Colliders[i] == colliderHit) {
				amount /= 3; break;
			}
		}

		if( invulnerable )
		{
			// Plays the next line only while some remain and at least TIME_BETWEEN_INVUL_DIALOGUE
			// seconds have passed. With 30 s, hits at 10 s and 25 s give one line, and the next
			// can come after 40 s.
			if( invulnerableDialogueCounter < invulnerableDialogue.Length && ( NetworkManager.time - lastInvulnerableDialogueTimer ) > TIME_BETWEEN_INVUL_DIALOGUE )
			{
				lastInvulnerableDialogueTimer = NetworkManager.time;

				invulnerableDialogue[invulnerableDialogueCounter].gameObject.SetActive( true );
				invulnerableDialogueCounter++;
			}

			// Lets the boss register the attacker even while invulnerable.
			IAmBeingAttackedBy( attacker, amount );
		}

		return base.Damage (attacker, amount, location, type, colliderHit, origin);
	}

	/// <summary>
	/// Brings a joining player up to date: each unrecycled turret is attached by slot and viewID,
	/// then RPCEndTransform is sent if the boss has already transformed.
	/// </summary>
	public override void StatsOnSendNetworkState( PhotonPlayer otherPlayer )
	{
		for( int i = 0; i < turretAttachments.Length; i++ )
		{
			if( turrets[i] && turrets[i].gameObject )
			{
				int viewID = turrets[i].GetComponent<PhotonView>().viewID;
				if (!RecycleManager.instance.IsRecycled(turrets[i].gameObject)) {
					photonView.RPC ("RPCAttachTurret", otherPlayer, i, viewID);
				}
			}
		}

		if( transformed )
		{
			photonView.RPC("RPCEndTransform", otherPlayer);
		}
	}
}
