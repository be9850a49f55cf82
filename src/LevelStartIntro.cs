/*
 * Runs the level-start shuttle landing sequence and the paths that skip or replay it. OnStartLevel
 * steps through the landing and open cameras, waiting for each camera's animation clip length. It
 * then switches to the main camera, re-enables the players and raises OnLevelStartScriptFinished
 * on GameEventManager. The skipIntro and mainIntro flags, shared by OnGUI, Update and SkipIntro,
 * decide when the player may cut in. SkipIntro stops the running coroutine and starts
 * OnRestartLevel, which reaches the same end state and raises the same event after one frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelStartIntro : MonoBehaviour {

	private bool skipIntro;
	private Teletyper teletyper;

	enum CameraSequence
	{
		LANDING,
		IMPACT,
		OPEN,
		MAIN,
		CLOSE,
		TAKEOFF,
		
		LEVELLOAD
		
	}
	public Camera cameraLanding;
	public Camera cameraOpen;
	public Camera cameraMAIN;
	public Camera cameraClose;
	public Camera cameraTakeOff;
	
	public Camera cameraLevelLoad;

	public float timmingLanding = 6;

	/// <summary>
	/// Activates the one camera object that matches the sequence and deactivates the rest; IMPACT
	/// matches none of the fields, so it turns every camera off. cameraLevelLoad is optional.
	/// </summary>
	private void SwitchCamera(CameraSequence sequence)
	{
		Debug.Log("switching camera to ............ " + sequence);
		cameraLanding.gameObject.SetActive(sequence == CameraSequence.LANDING);
		cameraOpen.gameObject.SetActive(sequence == CameraSequence.OPEN);
		cameraMAIN.gameObject.SetActive(sequence == CameraSequence.MAIN);
		cameraClose.gameObject.SetActive(sequence == CameraSequence.CLOSE);
		cameraTakeOff.gameObject.SetActive(sequence == CameraSequence.TAKEOFF);
		if (cameraLevelLoad)
		{
			cameraLevelLoad.gameObject.SetActive(sequence == CameraSequence.LEVELLOAD);
		}
		Muzak.instance.DisableDoppler();
	}
	
	/// <summary>
	/// cameraMAIN's GameObject stays active with only its Camera component disabled; the other
	/// cameras are deactivated.
	/// </summary>
	public void DisableAllCameras()
	{
		cameraLanding.gameObject.SetActive(false);
		cameraOpen.gameObject.SetActive(false);
		cameraMAIN.gameObject.SetActive(true);
		cameraMAIN.enabled = false;
		cameraClose.gameObject.SetActive(false);
		cameraTakeOff.gameObject.SetActive(false);
		if (cameraLevelLoad)
		{
			cameraLevelLoad.gameObject.SetActive(false);
		}
	}
	
	private void Awake()
	{
		// The teletyper starts disabled and is switched on only once the landing camera is up.
		teletyper = GetComponent<Teletyper>();
		if (teletyper) teletyper.enabled = false;
	}
	
	private IEnumerator OnStartLevel()
	{
		Debug.Log("ON START LEVEL");
		if (skipIntro)
		{
			Debug.Log("SKIP");
			SkipIntro();
		}
		else
		{
			// mainIntro spans the landing and open phases and gates the skip button and the skip
			// keys.
			mainIntro = true;
			
			Shuttle shuttle = Shuttle.instance;
			
			SwitchCamera(CameraSequence.LANDING);
		
			// One frame passes between activating the landing camera and enabling the teletyper
			// and hiding the players.
			yield return null;
		
			if (teletyper) teletyper.enabled = true;
		
			for (int i =0; i < Player.players.Count; i++) {
				if (Player.players[i])
				{
					Player.players[i].gameObject.SetActive(false);
				}
			}
		
			shuttle.ShowAnimatedShuttle();
		
			Shuttle.instance.moving = false;
			
			shuttle.dummySpider.SetActive(false);
			
			float timerBugTest = Time.time;
			// Waits exactly the landing camera's clip length, so cameraLanding and cameraOpen each
			// need an animation with a clip.
			yield return new WaitForSeconds(cameraLanding.animation.clip.length);
			
			GameGUIManager.instance.hideGUI = true;
			
			EndlessWaveGenerator.instance.Initialise();
			
			Debug.LogError(">>>>>>>>>>>>>>> delay : "+cameraLanding.animation.clip.length+" yield : "+(Time.time-timerBugTest));
			
			SwitchCamera(CameraSequence.OPEN);
			yield return new WaitForSeconds(cameraOpen.animation.clip.length);
		
			
			mainIntro = false;
		
			SwitchCamera(CameraSequence.MAIN);
			
			MouseOrbitAndZoomCamera.instance.Snap();
		
			shuttle.dummySpider.SetActive (false);
		
			// Once the full intro has run, skipIntro is set, so later SkipIntro calls return at
			// once.
			skipIntro = true;
			
			for (int i =0; i < Player.players.Count; i++) {
				if (Player.players[i])
				{
					Player.players[i].gameObject.SetActive(true);
					Player.players[i].thirdPerson.Wakeup();
				}
			}
			
			shuttle.moving = false;
			shuttle.StopJets();
			shuttle.ShowStaticShuttle();
			
			if (teletyper) teletyper.enabled = false;
			
			Debug.Log("SENDING START SCRIPT FINISHED MESSAGE");
			GameEventManager.instance.OnLevelStartScriptFinished();
			
			GameGUIManager.instance.hideGUI = false;
			
			// Stores a per-scene flag, "levelintro-" plus the scene name, set to 1 once the full
			// intro has played.
			XPlayerPrefs.SetInt("levelintro-"+Application.loadedLevelName,1);
			
		}
		
	}
	
	void OnLevelReady ()
	{
		Shuttle shuttle = Shuttle.instance;
		shuttle.ShowAnimatedShuttle();
		
		if (cameraLevelLoad)
		{
			SwitchCamera(CameraSequence.LEVELLOAD);
		}
		else
		{
			SwitchCamera(CameraSequence.LANDING);
		}
		
		// Play, Sample, Stop poses the shuttle on the first frame of "land" and holds it there
		// without animating.
		shuttle.anim.Play("land");
		shuttle.anim.Sample();
		shuttle.anim.Stop();
		
		for (int i =0; i < Player.players.Count; i++) {
			if (Player.players[i])
			{
				Player.players[i].gameObject.SetActive(false);
			}
		}
		
		// Player.me is hidden separately from the players list.
		if (Player.me)
		{
			Player.me.gameObject.SetActive(false);
		}
	}
	
	IEnumerator OnRestartLevel()
	{
		Debug.Log("RESTART LEVEL");
		
		if (teletyper)
			teletyper.enabled = false;

		SwitchCamera(CameraSequence.MAIN);
		
		skipIntro = true;
		
		Shuttle shuttle = Shuttle.instance;
		
		shuttle.ShowStaticShuttle();
		shuttle.booster.Enable();
		MouseOrbitAndZoomCamera.instance.Snap();
		
		Shuttle.instance.moving =true;
		
		shuttle.ShowDummySpider();
		
		shuttle.HideDummySpider();
		
		for (int i =0; i < Player.players.Count; i++) {
			if (Player.players[i])
			{
				Player.players[i].gameObject.SetActive(true);
				Player.players[i].thirdPerson.Wakeup();
			}
		}
		
		Shuttle.instance.moving = false;
		Shuttle.instance.StopJets();
		shuttle.ShowStaticShuttle();
		
		yield return null;
		
		// The finish event is raised one frame after the cameras, shuttle and players are set up.
		GameEventManager.instance.OnLevelStartScriptFinished();
		
		GameGUIManager.instance.hideGUI = false;
		
		Debug.Log("END OF RESTART LEVEL");
	}
	
	IEnumerator OnEndLevel()
	{
		yield return null;
		
	}
	
	bool mainIntro;
	
	void OnGUI ()
	{
		// Shows the skip button only while mainIntro is set, on the network master, with the GUI
		// shown and the game not paused. As this class sets hideGUI true after the landing clip,
		// the button appears during the landing phase only.
		if ( mainIntro && !GameGUIManager.instance.paused && NetworkManager.isMaster && !GameGUIManager.instance.hideGUI)
		{
			GUI.skin = ObjectManager.instance.skin;
			if (GUI.Button(GameGUIManager.BottomRightMinusRect(GameGUIManager.instance.skipIntroRect), GameGUIManager.instance.skipIntroIcon))
			{
				GameGUIManager.instance.ClickSound(cameraMAIN.transform.position);
				SkipIntro();
			}
		}
	}
	
	void Update () {
		if (!skipIntro && mainIntro && !GameGUIManager.instance.paused && NetworkManager.isMaster && !GameGUIManager.instance.hideGUI)
		{
			// Jump always skips the intro; the Skip Dialogue button skips it only when no dialogue
			// is playing.
			if (XInput.GetButtonDown("Jump") || (XInput.GetButtonDown("Skip Dialogue") && !DialogueManager.instance.playing))
			{
				SkipIntro();
			}
		}
	}

	public void SkipIntro()
	{
		// Guarded by skipIntro, so repeated calls from the button, the keys or the network do
		// nothing after the first.
		if (!skipIntro)
		{
			if (teletyper)
				teletyper.enabled = false;
		
			// Stops OnStartLevel wherever it is waiting. This must come before
			// StartCoroutine(OnRestartLevel) below, or that coroutine would be stopped too.
			StopAllCoroutines();
		
			mainIntro = false;
			skipIntro = true;
		
			SwitchCamera(CameraSequence.MAIN);
			
			Shuttle.instance.anim.Play("idle");
			Shuttle.instance.anim.Sample();
			Shuttle.instance.anim.Stop();
			Shuttle.instance.rocketSounds.Stop();
			Shuttle.instance.StopJets();
		
			Muzak.instance.DisableDoppler();
			
			StartCoroutine(OnRestartLevel());
			
			DialogueManager.instance.SkipDialogue();
			// Only a connected master forwards the skip over the network.
			if (NetworkManager.isMaster && NetworkManager.connected)
			{
				NetworkManager.instance.SkipIntro();
			}
			
		}
	}
	
	
	public void StopIntro ()
	{
		// Halts the intro or restart coroutine without any of SkipIntro's camera and player setup.
		StopAllCoroutines();
	}
}
