using UnityEngine;
using System.Collections;
#pragma warning disable 0219

/// <summary>
/// Plays the crash-landing intro as one coroutine of timed stages, each of which reparents the
/// shuttle to that stage's node and switches camera. Skipping jumps straight to the playable setup.
/// </summary>
public class LevelStartPlanetFall : MonoBehaviour {

	public Camera cameraSpace;
	public Camera cameraCruising;
	public Camera cameraPlanetFall;
	public Camera cameraEntry;
	public Camera cameraLanding;
		
	public Camera cameraOpen;
	public Camera cameraMAIN;
	public Camera cameraClose;
	public Camera cameraTakeOff;

	public GameObject space;
	public GameObject crash;
	public GameObject planetFall;
	public GameObject entry;
	public GameObject remaining;
	public GameObject fallingArmour;

	public Transform spaceShuttleNode;
	public Transform cruisingShuttleNode;
	public Transform planetFallShuttleNode;
	public Transform entryShuttleNode;
	public Transform remainingSceneShuttleNode;

	public AudioSource audioIntro;
	public AudioSource audioIntroAfterImpact;
	public GameObject audioGame;
	
	float[] originalDoppler;
	public AudioSource[] audioSources;

	Shuttle shuttle;
	GameObject player;

	Teletyper teletyper;
	public GameObject dialogueIntro;

	public ParticleSystem[] extraSmoke;

	public Rigidbody armour1;
	public Rigidbody armour2;
	public Rigidbody armour3;
	public Rigidbody armour4;
	
	public float timeBeforeDamage = 5.0f;
	public float shuttleHealthDamage = 100.0f;
	public float timeloseArmor1;
	public float timeloseArmor2;
	public float timeloseArmor3;
	public float timeLoseAmor4;
	public float ouchTime = 1.8f;
	public float warningTime = 3.0f;

	public GameObject dustPuff;

	bool mainIntro = false;

	public Transform rock;
	public AudioClip ouchClip;
	public GameObject placidDrive;

	bool skipIntro = false;

	Shake shake;

	public ParticleSystem spaceDust;
	public ParticleSystem spaceRocks;

	enum CameraSequence {SPACE,CRUISING,PLANETFALL,ENTRY,LANDING,IMPACT,OPEN,MAIN,CLOSE,TAKEOFF};
	/// <summary>
	/// Exactly one camera stays active, the one matching the sequence. IMPACT matches none, so
	/// passing it would turn every camera off.
	/// </summary>
	void SwitchCamera(CameraSequence sequence)
	{
		// Doppler is muted on each cut so the sudden camera jump does not produce a pitch swing on
		// moving sources.
		DisableDoppler();

		cameraSpace.gameObject.SetActive((sequence == CameraSequence.SPACE));
		cameraCruising.gameObject.SetActive((sequence == CameraSequence.CRUISING));
		cameraPlanetFall.gameObject.SetActive((sequence == CameraSequence.PLANETFALL));
		cameraEntry.gameObject.SetActive((sequence == CameraSequence.ENTRY));
		cameraLanding.gameObject.SetActive((sequence == CameraSequence.LANDING));

		cameraOpen.gameObject.SetActive((sequence == CameraSequence.OPEN));
		cameraMAIN.gameObject.SetActive((sequence == CameraSequence.MAIN));
		cameraClose.gameObject.SetActive((sequence == CameraSequence.CLOSE));
		cameraTakeOff.gameObject.SetActive((sequence == CameraSequence.TAKEOFF));
	}

	/// <summary>
	/// Saves each source's doppler level, zeroes it, and restores it half a second later. If this
	/// runs again within that half second, the array is rebuilt from the already zeroed levels, and
	/// zero is what gets restored.
	/// </summary>
	public void DisableDoppler()
	{
		originalDoppler = new float[audioSources.Length];

		for (int i=0;i<audioSources.Length;i++)
		{
			if(audioSources[i])
			{
				originalDoppler[i] = audioSources[i].dopplerLevel;
				audioSources[i].dopplerLevel = 0;
			}
		}
		StartCoroutine(FixDoppler());
	}

	/// <summary>
	/// Null entries in audioSources are skipped here and when saving, so their slots in
	/// originalDoppler stay 0 and are never used.
	/// </summary>
	IEnumerator FixDoppler()
	{
		yield return new WaitForSeconds(0.5f);
		for (int i=0;i<audioSources.Length;i++)
		{
			if(audioSources[i])
				audioSources[i].dopplerLevel = originalDoppler[i];
		}
	}

	void Awake()
	{
		dustPuff.gameObject.SetActive(false);
		dialogueIntro.SetActive(false);

		for (int i=0;i<extraSmoke.Length;i++)
			extraSmoke[i].enableEmission = false;

		// Music ignores the listener volume and is scaled by the GUI music setting instead; Update
		// keeps it in step each frame.
		audioIntro.ignoreListenerVolume = true;
		audioGame.audio.ignoreListenerVolume = true;
		audioIntroAfterImpact.ignoreListenerVolume = true;
		audioIntro.volume = GameGUIManager.instance.musicVolume;
		audioIntroAfterImpact.volume = GameGUIManager.instance.musicVolume;
		audioGame.audio.volume = GameGUIManager.instance.musicVolume;
	}

	
	/// <summary>
	/// Only acts while the main intro is running; it resets the scene to its pre-intro frozen
	/// state.
	/// </summary>
	public void OnCancelLoading()
	{
		if(mainIntro)
			OnLevelReady();
	}


	/// <summary>
	/// Puts the scene in the first frame of the intro with nothing animating: only space is shown,
	/// the animations are stopped, and shake is off. Shake is looked up here, so OnStartLevel can
	/// use it only after this has run.
	/// </summary>
	void OnLevelReady()
	{

		shuttle = Shuttle.instance;
		shuttle.ShowAnimatedShuttle();
		shuttle.ShowPlacidDrive();
		shuttle.stats.immobile = true;
		Shuttle.instance.moving = true;
		shuttle.stats.UpdateHealthMaterial();


		crash.SetActive(false);
		planetFall.SetActive(false);
		entry.SetActive(false);
		fallingArmour.SetActive(false);
		remaining.SetActive(false);
		RenderSettings.fog = false;
		
		spaceDust.enableEmission = false;
		spaceRocks.enableEmission = false;

		space.SetActive(true);
		space.animation.Stop();
		
		SwitchCamera(CameraSequence.SPACE);

		if(cameraSpace.animation)
			cameraSpace.animation.Stop();

		audioGame.SetActive(false);

		shake = cameraSpace.GetComponent<Shake>();
		shake.enabled = false;

	}

	IEnumerator OnStartLevel()
	{
		// Once the intro has finished or been skipped, a later start skips again instead of
		// replaying.
		if(skipIntro)
		{
			SkipIntro();
			yield break;
		}
	
		mainIntro = true;

		shuttle = Shuttle.instance;
		shuttle.ShowAnimatedShuttle();
		shuttle.ShowPlacidDrive();

		Shuttle.instance.moving = true;

		// The first player is kept so it can be placed at the dummy spider when the shuttle lands.
		player = Player.players[0].gameObject;

		for (int i=0;i<Player.players.Count;i++)
			if(Player.players[i])
				Player.players[i].gameObject.SetActive(false);

		entry.SetActive(false);
		fallingArmour.SetActive(false);
		crash.SetActive(false);
		fallingArmour.SetActive(false);

		RenderSettings.fog = false;

		if(shake)
			shake.enabled = true;


		audioIntro.Play();

		
	
		audioGame.SetActive(false);

		space.animation.Play();
		// remainingTime tracks what is left of the current stage's clip. It shrinks by each wait,
		// so the final wait ends the stage when the clip does. For example, a 10 s space clip
		// gives a 3 s wait, then a 7 s wait.
		float remainingTime = space.animation.clip.length;
		space.SetActive(true);

		
		spaceDust.enableEmission = true;
		spaceRocks.enableEmission = true;
		
		SwitchCamera(CameraSequence.SPACE);



		shuttle.transform.parent = spaceShuttleNode;
		shuttle.transform.localPosition = Vector3.zero;
		shuttle.transform.localRotation = Quaternion.identity;	
		shuttle.anim.Play("rattling");


		armour1.gameObject.SetActive(true);
		armour2.gameObject.SetActive(true);
		armour3.gameObject.SetActive(true);
		armour4.gameObject.SetActive(true);

		placidDrive.SetActive(true);


		yield return new WaitForSeconds(3.0f);
		remainingTime-=3.0f;
		dialogueIntro.SetActive(true);

		yield return new WaitForSeconds(remainingTime);


		crash.SetActive(true);
		shuttle.transform.parent = cruisingShuttleNode;
		shuttle.transform.localPosition = Vector3.zero;
		shuttle.transform.localRotation = Quaternion.identity;		
		
		remainingTime = crash.animation.clip.length;
		space.SetActive(false);

		SwitchCamera(CameraSequence.CRUISING);
		audioGame.SetActive(false);
		shuttle.anim.Play("rattling");


		// This permanently reduces the serialized timeBeforeDamage on this instance. The two waits
		// together last the original timeBeforeDamage.
		timeBeforeDamage -= warningTime;
		remainingTime-=warningTime;
		yield return new WaitForSeconds(warningTime);


		yield return new WaitForSeconds(timeBeforeDamage);
		shuttle.HidePlacidDrive();
		audioIntro.Stop();
		audioIntroAfterImpact.Play();
		audioGame.SetActive(false);
		

		// The voice pack is off during the scripted hit so the ouch clip below plays instead of
		// the normal damage voice. Only the master applies the damage.
		shuttle.stats.voicePack.enabled = false;
		if(NetworkManager.isMaster)
			shuttle.stats.Damage(rock,shuttleHealthDamage, Damageable.DamageType.PHYSICAL);
		shuttle.stats.voicePack.enabled = true;

		for (int i=0;i<extraSmoke.Length;i++)
			extraSmoke[i].enableEmission = true;

		remainingTime-=timeBeforeDamage;

		// timeloseArmor3 is subtracted here although no wait of that length happens in this stage,
		// so this stage ends that much earlier than the crash clip.
		remainingTime-=timeloseArmor3;
		armour3.isKinematic = false;
		armour3.useGravity = false;
		armour3.detectCollisions = false;
    // Armour 3 drifts off without gravity or collisions, leaving the view in the cruising shot.
    armour3.AddForceAtPosition(50 * Vector3.right, shuttle.transform.position, ForceMode.VelocityChange);
		armour3.AddTorque(-20 * new Vector3(1,1,1));
		armour3.transform.parent = null;


		yield return new WaitForSeconds(ouchTime);
		remainingTime-=ouchTime;

		shuttle.stats.voiceAudio.gameObject.SetActive(true);
		shuttle.stats.voiceAudio.enabled = true;
		shuttle.stats.voiceAudio.clip = ouchClip;
		shuttle.stats.voiceAudio.dopplerLevel = 0;
		shuttle.stats.voiceAudio.Play();

		yield return new WaitForSeconds(remainingTime);

		planetFall.SetActive(true);
		remainingTime = planetFall.animation["Take 001"].length;
		planetFall.animation.Play("Take 001");

		SwitchCamera(CameraSequence.PLANETFALL);
	

		shuttle.transform.parent = planetFallShuttleNode;
		shuttle.transform.localPosition = Vector3.zero;
		shuttle.transform.localRotation = Quaternion.identity;
		crash.SetActive(false);

		// Waits one frame after activating planetFall before starting the shuttle animation.
		yield return null;
		shuttle.anim.Play("planet fall");


		yield return new WaitForSeconds(timeloseArmor1);
		crash.gameObject.SetActive(false);
		remainingTime-=timeloseArmor1;
		armour1.isKinematic = false;
		armour1.AddExplosionForce(200.0f,shuttle.transform.position,100f);
		armour1.transform.parent = null;

		yield return new WaitForSeconds(remainingTime);

		SwitchCamera(CameraSequence.ENTRY);
		entry.SetActive(true);
	
		shuttle.transform.parent = entryShuttleNode;
		shuttle.transform.localPosition = Vector3.zero;
		shuttle.transform.localRotation = Quaternion.identity;


		planetFall.SetActive(false);

		shuttle.ShowDummySpider();
		
		Animation entryAnim = entry.GetComponentInChildren<Animation>();
		// Each armour wait inside this stage is subtracted from the entry clip length, except the
		// timeloseArmor3 wait before the flaps open, so this stage overruns the clip by that
		// amount.
		remainingTime = entryAnim[entryAnim.clip.name].length; 
		
		yield return new WaitForSeconds(timeloseArmor2);
		remainingTime-=timeloseArmor2;
		armour2.isKinematic = false;
		armour2.AddExplosionForce(200.0f,shuttle.transform.position,100f);
		armour2.transform.parent = null;


		yield return new WaitForSeconds(timeloseArmor3);
		Shuttle.instance.anim.Play("open flaps");



		yield return new WaitForSeconds(timeLoseAmor4);
		remainingTime-=timeLoseAmor4;
		armour4.isKinematic = false;
		armour4.AddExplosionForce(200.0f,shuttle.transform.position,100f);
		armour4.transform.parent = null;
		yield return new WaitForSeconds(remainingTime);


		RenderSettings.fog = true;

		remaining.SetActive(true);

		RenderSettings.fog = true;

		Shuttle.instance.transform.parent = remainingSceneShuttleNode;
		Shuttle.instance.DisableArmourModel();


		shuttle.transform.localPosition = Vector3.zero;
		shuttle.transform.localRotation = Quaternion.identity;
		
		entry.SetActive(false);
		fallingArmour.SetActive(true);
		
		
		SwitchCamera(CameraSequence.LANDING);

		Shuttle.instance.CheckBoosterModel();

		Shuttle.instance.anim.Play("open flaps and fall");
		// Each shuttle clip is waited out by its own length before the next starts. The dust puff
		// appears 0.4 s into the ground hit, and the remaining wait subtracts that 0.4 s.
		yield return new WaitForSeconds(Shuttle.instance.anim["open flaps and fall"].length);
		Shuttle.instance.anim.Play("crash hit the ground");
		

		yield return new WaitForSeconds(0.4f);

		dustPuff.gameObject.SetActive(true);

		yield return new WaitForSeconds(Shuttle.instance.anim["crash hit the ground"].length-0.4f);

		
		for (int i=0;i<extraSmoke.Length;i++)
			extraSmoke[i].enableEmission = false;
		

		player.transform.position = shuttle.dummySpider.transform.position;
		player.transform.rotation = shuttle.dummySpider.transform.rotation;

		shuttle.StopJets();

		mainIntro = false;

		dialogueIntro.SetActive(false);

		// Playing, sampling and stopping "wake up" poses the dummy spider at the clip's first
		// frame without animating it.
		Animation animDummySpider = shuttle.dummySpider.GetComponentInChildren<Animation>();
		animDummySpider.Play("wake up");
		animDummySpider.Sample();
		animDummySpider.Stop();


		SwitchCamera(CameraSequence.OPEN);
		shuttle.anim.Play("open");
		shuttle.rocketSounds.Play("open");

		yield return new WaitForSeconds(shuttle.anim["open"].length);		


		SwitchCamera(CameraSequence.MAIN);
		audioGame.SetActive(true);
		MouseOrbitAndZoomCamera.instance.Snap();

		// Set before the players are woken, so input and GUI skipping no longer act.
		skipIntro = true;
		shuttle.dummySpider.SetActive(false);

		for (int i=0;i<Player.players.Count;i++)
		{
			if(Player.players[i])
			{
				// Reconnected players keep their own position; all others start where the dummy
				// spider stood.
				if(!Player.players[i].reconnected)
				{
					Player.players[i].transform.position = shuttle.dummySpider.transform.position;
					Player.players[i].transform.rotation = shuttle.dummySpider.transform.rotation;
				}
				
				Player.players[i].gameObject.SetActive(true);
				Player.players[i].thirdPerson.Wakeup();
			}
		}

		
		shuttle.moving = false;
		shuttle.ShowStaticShuttle();

		GameEventManager.instance.OnLevelStartScriptFinished();
		dialogueIntro.SetActive(false);
		shuttle.booster.Enable();
		// Records that this level's intro has been seen.
		XPlayerPrefs.SetInt("levelintro-"+Application.loadedLevelName,1);
	}

	/// <summary>
	/// Shared end state for both a finished skip and a restart. The shuttle is damaged again so a
	/// skipped intro still leaves the same health as a played one.
	/// </summary>
	IEnumerator OnRestartLevel()
	{
		if(shake)
			shake.enabled = false;

		SwitchCamera(CameraSequence.MAIN);

		Shuttle shuttle = Shuttle.instance;
		audioIntro.Stop();
		audioIntroAfterImpact.Stop();
		audioGame.SetActive(true);

		skipIntro = true;
		dialogueIntro.SetActive(false);

		// Waits one frame before setting fog and the final camera, so the changes made by
		// SkipIntro take effect first.
		yield return null;

		RenderSettings.fog = true;
		
		SwitchCamera(CameraSequence.MAIN);
		mainIntro = false;
		
		shuttle.ShowStaticShuttle();
		shuttle.booster.Enable();

		shuttle.stats.voicePack.enabled = false;
		if(NetworkManager.isMaster)
			shuttle.stats.Damage(rock,shuttleHealthDamage, Damageable.DamageType.PHYSICAL);
		shuttle.stats.voicePack.enabled = true;


		Shuttle.instance.moving = true;
		shuttle.HideDummySpider();


		for (int i=0;i<Player.players.Count;i++)
		{
			if(Player.players[i])
			{
				Player.players[i].transform.position = shuttle.dummySpider.transform.position;
				Player.players[i].transform.rotation = shuttle.dummySpider.transform.rotation;
			}
		}
		MouseOrbitAndZoomCamera.instance.Snap();
		shuttle.HideDummySpider();

		for (int i=0;i<Player.players.Count;i++)
		{
			if(Player.players[i])
			{
				Player.players[i].gameObject.SetActive(true);
				Player.players[i].thirdPerson.Wakeup();
			}
		}
		
		Shuttle.instance.moving = false;
		Shuttle.instance.StopJets();
		
		GameEventManager.instance.OnLevelStartScriptFinished();
	}


	IEnumerator OnEndLevel()
	{
		armour1.gameObject.SetActive(false);
		armour2.gameObject.SetActive(false);
		armour3.gameObject.SetActive(false);
		armour4.gameObject.SetActive(false);

		Shuttle shuttle = Shuttle.instance;
		shuttle.ShowAnimatedShuttle();
		shuttle.booster.Disable();
		Shuttle.instance.moving = true;

		SwitchCamera(CameraSequence.CLOSE);
		Player.players[0].gameObject.SetActive(false);
		shuttle.ShowDummySpider();

		shuttle.TakeOff();
		shuttle.rocketSounds.Play("takeoff");

		yield return new WaitForSeconds(3.5f);
		SwitchCamera(CameraSequence.TAKEOFF);
	}



	void Update()
	{

		

		// Only the master may skip; the skip is then sent to the others through NetworkManager
		// when connected.
		if(!skipIntro && mainIntro && NetworkManager.isMaster && !GameGUIManager.instance.paused && !GameGUIManager.instance.hideGUI)
		{
			if(XInput.GetButtonDown("Jump") || (XInput.GetButtonDown("Skip Dialogue") && !DialogueManager.instance.playing))
				SkipIntro();
		}


		
		audioIntro.audio.volume = GameGUIManager.instance.musicVolume * GameGUIManager.instance.masterVolume * GameGUIManager.instance.duckingFromDialogue;
		audioIntroAfterImpact.audio.volume = GameGUIManager.instance.musicVolume * GameGUIManager.instance.masterVolume * GameGUIManager.instance.duckingFromDialogue;
		audioGame.audio.volume = GameGUIManager.instance.musicVolume * GameGUIManager.instance.masterVolume * GameGUIManager.instance.duckingFromDialogue;
	}


	void OnGUI()
	{
		if(GameGUIManager.instance.hideGUI)
			return;

		if(mainIntro && NetworkManager.isMaster && !GameGUIManager.instance.paused && !GameGUIManager.instance.hideGUI)
		{
			GUI.skin = ObjectManager.instance.skin;
			
			if(GUI.Button(GameGUIManager.BottomRightMinusRect(GameGUIManager.instance.skipIntroRect), GameGUIManager.instance.skipIntroIcon))
			{
				GameGUIManager.instance.ClickSound(cameraMAIN.transform.position);
				SkipIntro();
			}
		}
	}

	/// <summary>
	/// Runs at most once, because the skipIntro guard stops repeats from the network and from input
	/// in the same frame. StopAllCoroutines also ends any pending FixDoppler, so doppler levels
	/// zeroed by the last cut stay at zero.
	/// </summary>
	public void SkipIntro()
	{
		if(skipIntro)
			return;

		skipIntro = true;
		StopAllCoroutines();

		mainIntro = false;

		space.SetActive(false);
		crash.SetActive(false);
		planetFall.SetActive(false);
		entry.SetActive(false);
		remaining.SetActive(true);
		fallingArmour.SetActive(false);
		dialogueIntro.SetActive(false);

		for (int i=0;i<extraSmoke.Length;i++)
			extraSmoke[i].enableEmission = false;

		RenderSettings.fog = true;

		Shuttle shuttle = Shuttle.instance;
		shuttle.transform.parent = null;

		SwitchCamera(CameraSequence.MAIN);



		planetFall.SetActive(false);
		entry.SetActive(false);
		fallingArmour.SetActive(false);
		cameraLanding.gameObject.SetActive(false);

		shuttle.anim.Play("idle");
		shuttle.anim.Sample();
		shuttle.anim.Stop();

		// Healed to full here; OnRestartLevel then applies shuttleHealthDamage, so a skip ends at
		// max health minus that damage.
		shuttle.stats.Heal(Shuttle.instance.stats.maxHealth);


		shuttle.DisableBoosterModel();
		shuttle.DisableArmourModel();
		shuttle.transform.parent = remainingSceneShuttleNode;
		shuttle.transform.localPosition = Vector3.zero;
		shuttle.transform.localRotation = Quaternion.identity;
		if(Muzak.instance)
			Muzak.instance.DisableDoppler();

		StartCoroutine(OnRestartLevel());


		DialogueManager.instance.SkipDialogue();

		if(NetworkManager.connected && NetworkManager.isMaster)
			NetworkManager.instance.SkipIntro();
	}

	public void StopIntro()
	{
		StopAllCoroutines();
	}
}
