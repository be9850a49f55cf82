/*
 * Runs the level's camera sequence from intro to play to victory. OnStartLevel plays the intro
 * camera's animation, waits for its clip length, then starts OnRestartLevel. That routine switches
 * to the main camera, places the local player at the shuttle's dummy spider and wakes every
 * player. Skipping stops the running coroutines and jumps straight to OnRestartLevel. The
 * skipIntro and mainIntro flags, shared by Update, OnGUI and the coroutines, record whether the
 * intro is still running.
 */
using UnityEngine;
using System.Collections;

public class LevelStartScriptChallengeNightmare : MonoBehaviour {

	public Camera cameraIntro;
	public Camera cameraMAIN;
	public Camera cameraVictory;
	public Camera cameraLevelLoad;
	enum CameraSequence {INTRO,MAIN,VICTORY,LEVELLOAD};
	
	/// <summary>
	/// Activates only the camera that matches the sequence and deactivates the others; unassigned
	/// camera fields are skipped.
	/// </summary>
	void SwitchCamera(CameraSequence sequence)
	{
		Debug.Log("switching camera to ............ "+sequence);

		if(cameraIntro)
			cameraIntro.gameObject.SetActive((sequence == CameraSequence.INTRO));

	  	if(cameraMAIN)
			cameraMAIN.gameObject.SetActive((sequence == CameraSequence.MAIN));

		if(cameraVictory)
			cameraVictory.gameObject.SetActive((sequence == CameraSequence.VICTORY));
		
		if(cameraLevelLoad)
			cameraLevelLoad.gameObject.SetActive((sequence == CameraSequence.LEVELLOAD));

		if(Muzak.instance)
			Muzak.instance.DisableDoppler();
	}

	/// <summary>
	/// The main camera's GameObject stays active with only its Camera component disabled; unlike
	/// SwitchCamera, this requires the intro, main and victory cameras to be assigned.
	/// </summary>
	public void DisableAllCameras()
	{
		cameraIntro.gameObject.SetActive(false);
		cameraMAIN.gameObject.SetActive(true);
		cameraMAIN.enabled = false;
		cameraVictory.gameObject.SetActive(false);

		if(cameraLevelLoad)
			cameraLevelLoad.gameObject.SetActive(false);

	}
	void OnLevelReady()
	{
		SwitchShuttleAndSpiderToGameSetup();

		if(cameraLevelLoad)
		{
			SwitchCamera(CameraSequence.LEVELLOAD);
		}
		else
		{
			SwitchCamera(CameraSequence.INTRO);
			if(cameraIntro.animation)
				cameraIntro.animation.Stop();
		}
	}



	bool skipIntro = false;
	bool mainIntro = false;

	IEnumerator OnStartLevel()
	{
		if(skipIntro)
		{
			SkipIntro();
			yield break;
		}

		Debug.Log("ON START LEVEL");

		mainIntro = true;
		Shuttle.instance.moving = true;

		SwitchShuttleAndSpiderToGameSetup();

		SwitchCamera(CameraSequence.INTRO);
		
		if(cameraIntro.animation)
			cameraIntro.animation.Play();
		
		// The intro's completion flag for this scene is written only after this wait, so skipping
		// before then never stores it.
		yield return new WaitForSeconds(cameraIntro.animation.clip.length);	
	
		StartCoroutine(OnRestartLevel());
		XPlayerPrefs.SetInt("levelintro-"+Application.loadedLevelName,1);
	}

	IEnumerator OnRestartLevel()
	{
		yield return null;
		Debug.Log("ON RESTART LEVEL");

		// Setting skipIntro makes Update stop polling for skip input and turns later SkipIntro
		// calls into no-ops.
		skipIntro = true;
		mainIntro = false;
		SwitchCamera(CameraSequence.MAIN);

		SwitchShuttleAndSpiderToGameSetup();
	
		// Waits one more frame after the setup before the shuttle stops moving and the players
		// wake.
		yield return null;
		Shuttle.instance.moving = false;
		for (int i=0;i<Player.players.Count;i++)
		{
			if(Player.players[i])
			{
				Player.players[i].gameObject.SetActive(true);
				Player.players[i].thirdPerson.Wakeup();
			}
		}

		GameEventManager.instance.OnLevelStartScriptFinished();
	}

	void SwitchShuttleAndSpiderToGameSetup()
	{
		Shuttle shuttle = Shuttle.instance;
		Player player = Player.me;

		if(player)
		{
			player.transform.position = shuttle.dummySpider.transform.position;
			player.transform.rotation = shuttle.dummySpider.transform.rotation;	
			player.thirdPerson.ResetMovement();
			player.thirdPerson.immobile = true;
		}
		shuttle.ShowStaticShuttle();
		shuttle.booster.Enable();
		shuttle.HideDummySpider();

		Shuttle.instance.moving = true;
		Shuttle.instance.StopJets();
	}

	IEnumerator OnEndLevel()
	{
		yield return null;

		SwitchCamera(CameraSequence.VICTORY);
		Shuttle shuttle = Shuttle.instance;
		shuttle.ShowAnimatedShuttle();
		shuttle.booster.Disable();
		Shuttle.instance.moving = true;

		if(Player.me)
			Player.me.gameObject.SetActive(false);
		shuttle.ShowDummySpider();
	}

	void Update()
	{
		// Only the master handles skip input, and only while the intro runs and the GUI is neither
		// paused nor hidden.
		if(!skipIntro && mainIntro && NetworkManager.isMaster && !GameGUIManager.instance.paused && !GameGUIManager.instance.hideGUI)
		{
			
			if(XInput.GetButtonDown("Jump") || (XInput.GetButtonDown("Skip Dialogue") && !DialogueManager.instance.playing))
				SkipIntro();
		}
	}

	void OnGUI()
	{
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

	public void SkipIntro()
	{
		// The guard limits the skip to once per skipIntro cycle.
		if(!skipIntro)
		{
			skipIntro = true;
			Debug.Log("SKIP INTRO!");

			// Stopping the coroutines first cancels OnStartLevel's wait, so OnRestartLevel is not
			// started a second time when the clip ends.
			StopAllCoroutines();
			mainIntro = false;
			if(Muzak.instance)
				Muzak.instance.DisableDoppler();
		
			StartCoroutine(OnRestartLevel());

			if(NetworkManager.isMaster && NetworkManager.connected)
			 	NetworkManager.instance.SkipIntro();

			DialogueManager.instance.SkipDialogue();
		}
	}

	public void StopIntro()
	{
		StopAllCoroutines();
	}



}
