using UnityEngine;
using System.Collections;

/// <summary>
/// Landing intro for a level: shuttle lands, opens, then hands control to the main camera. Message
/// methods (OnStartLevel, OnLevelReady, OnRestartLevel, OnEndLevel) are entry points for the level
/// flow.
/// </summary>
public class LevelStartScriptLand : MonoBehaviour
{
	
	public Camera cameraLanding;
	public Camera cameraOpen;
	public Camera cameraMAIN;
	public Camera cameraClose;
	public Camera cameraTakeOff;
	public Camera cameraLevelLoad;
	
	private enum CameraSequence
	{
		LANDING,
		IMPACT,
		OPEN,
		MAIN,
		CLOSE,
		TAKEOFF,
		LEVELLOAD
	};
	
	private bool skipIntro = false;
	Teletyper teletyper;
	bool mainIntro = false;
	
	/// <summary>
	/// Exactly one cutscene camera is left active; IMPACT has no camera here, so passing it turns
	/// every camera off.
	/// </summary>
	void SwitchCamera( CameraSequence sequence)
	{
		cameraLanding.gameObject.SetActive( sequence == CameraSequence.LANDING );
		cameraOpen.gameObject.SetActive( sequence == CameraSequence.OPEN );
		cameraMAIN.gameObject.SetActive( sequence == CameraSequence.MAIN );
		cameraClose.gameObject.SetActive( sequence == CameraSequence.CLOSE );
		cameraTakeOff.gameObject.SetActive( sequence == CameraSequence.TAKEOFF );
		if( cameraLevelLoad )
		{
			cameraLevelLoad.gameObject.SetActive( sequence == CameraSequence.LEVELLOAD );
		}
		
		Muzak.instance.DisableDoppler();
	}
	
	public void DisableAllCameras()
	{
		cameraLanding.gameObject.SetActive( false );
		cameraOpen.gameObject.SetActive( false );
		cameraMAIN.gameObject.SetActive( true );
		// The MAIN object stays active but its Camera component is off until the teletyper enables
		// it.
		cameraMAIN.enabled = false; //Enable by teletyper before text is displayed to reduce fez's
		cameraClose.gameObject.SetActive( false );
		cameraTakeOff.gameObject.SetActive( false );
		if( cameraLevelLoad )
		{
			cameraLevelLoad.gameObject.SetActive( false );
		}
		
	}
	void Awake()
	{
		teletyper = GetComponent<Teletyper>();
		if(teletyper)
			teletyper.enabled = false;
	}
	
	/// <summary>
	/// skipIntro is already true after a finished intro or a restart, so a second start goes
	/// straight to the skip path instead of replaying the landing.
	/// </summary>
	IEnumerator OnStartLevel()
	{
		if(skipIntro)
		{
			Debug.Log("SKIP");
			SkipIntro();
		}
		else
		{
			mainIntro = true;
			Shuttle shuttle = Shuttle.instance;
			shuttle.ShowAnimatedShuttle();
			
			
			SwitchCamera( CameraSequence.LANDING);
			if(cameraLanding.animation) cameraLanding.animation.Play();
			GameObject player = Player.me.gameObject;			
			// One frame passes with the landing camera active before the teletyper is enabled and
			// players are hidden.
			yield return null;
			
			if(teletyper)
			teletyper.enabled = true;
			for(int i=0;i<Player.players.Count;i++)
				if(Player.players[i])
					Player.players[i].gameObject.SetActive(false);
			Shuttle.instance.moving = true;
			shuttle.FireJets();
			shuttle.anim.Play("land");
			shuttle.rocketSounds.Play("land");
			shuttle.ShowDummySpider();
			
			// The wait follows the "land" clip length, so changing the clip changes the intro
			// timing.
			yield return new WaitForSeconds(shuttle.anim["land"].length);
			
			
			// The local player is moved to the dummy spider's pose before the dummy is hidden, so
			// the hand-off to the real player has no visible jump.
			player.transform.position = shuttle.dummySpider.transform.position;
			player.transform.rotation = shuttle.dummySpider.transform.rotation;
			shuttle.booster.Enable();

			Animation animDummySpider = shuttle.dummySpider.GetComponentInChildren<Animation>();
			// Play, Sample, Stop holds the dummy on the first "wake up" frame without letting it
			// animate.
			animDummySpider.Play("wake up");
			animDummySpider.Sample();
			animDummySpider.Stop();
			
			SwitchCamera( CameraSequence.OPEN);
			
			shuttle.anim.Play("open");
			shuttle.rocketSounds.Play("open");
			
			
			
			yield return new WaitForSeconds(shuttle.anim["open"].length);
			mainIntro = false;
			
			SwitchCamera( CameraSequence.MAIN);
			MouseOrbitAndZoomCamera.instance.Snap();
			
			shuttle.dummySpider.SetActive(false);
			// Set before players wake so a late skip request finds skipIntro true and does
			// nothing.
			skipIntro = true;
			
			for(int i=0;i<Player.players.Count;i++){
				if(Player.players[i])
				{
					// Reconnected players keep their current position instead of being moved to
					// the shuttle.
					if(!Player.players[i].reconnected)
					{
						Player.players[i].transform.position = shuttle.dummySpider.transform.position;
						Player.players[i].transform.rotation = shuttle.dummySpider.transform.rotation;
					}
					Player.players[i].gameObject.SetActive(true);
					Player.players[i].thirdPerson.Wakeup();
				}
			}
						
			// skippable begins
			shuttle.moving = false;
			shuttle.StopJets();
			shuttle.ShowStaticShuttle();
			if(teletyper)
				teletyper.enabled = false;
			// skippable ends
			
			
			
			Debug.Log("SENDING START SCRIPT FINISHED MESSAGE");
			
			GameEventManager.instance.OnLevelStartScriptFinished();
			
			
			// Records that this level's intro has been seen, keyed by level name.
			XPlayerPrefs.SetInt("levelintro-" + Application.loadedLevelName, 1);
		}
	}
	
	void OnCancelLoading()
	{
		
		
		if(Shuttle.instance)
			Shuttle.instance.anim.Stop();
			
	}
	
	/// <summary>
	/// Freezes the scene on the first frame of the landing while loading, with all players hidden
	/// so none show in the shot.
	/// </summary>
	void OnLevelReady()
	{
		Shuttle shuttle = Shuttle.instance;
		shuttle.ShowAnimatedShuttle();
		
		if(cameraLevelLoad)
		{
			SwitchCamera( CameraSequence.LEVELLOAD);
		}
		else
		{

			SwitchCamera( CameraSequence.LANDING);
			if(cameraLanding.animation)
			{
				cameraLanding.animation.Play();
				cameraLanding.animation.Sample(); //So that thick players aren't in frame...
				cameraLanding.animation.Stop();
			}
		}

		shuttle.anim.Play("land");
		shuttle.anim.Sample();
		shuttle.anim.Stop();
		
		Shake shake = cameraLanding.GetComponent<Shake>();
		if(shake)
			shake.enabled = false;

		for(int i=0;i<Player.players.Count;i++)
			if(Player.players[i])
				Player.players[i].gameObject.SetActive(false);
		if(Player.me){
			Player.me.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Also run by SkipIntro: places everyone at the shuttle and finishes the start script without
	/// playing cutscenes.
	/// </summary>
	IEnumerator OnRestartLevel()
	{
		Debug.Log( "RESTART LEVEL" );
		if(teletyper)
			teletyper.enabled = false;
		SwitchCamera( CameraSequence.MAIN);
		skipIntro = true;
		Shuttle shuttle = Shuttle.instance;
		shuttle.ShowStaticShuttle();
		shuttle.booster.Enable();
		MouseOrbitAndZoomCamera.instance.Snap();
		Shuttle.instance.moving = true;	
		
		shuttle.ShowDummySpider();
		// Waits one frame after showing the dummy spider before reading its pose.
		yield return null;		
		
		GameObject player = Player.me.gameObject;


		player.transform.position = shuttle.dummySpider.transform.position;
		player.transform.rotation = shuttle.dummySpider.transform.rotation;
		
		
		
		shuttle.HideDummySpider();
		for(int i=0;i<Player.players.Count;i++){
				if(Player.players[i])
				{
					if(!Player.players[i].reconnected)
					{
						Player.players[i].transform.position = shuttle.dummySpider.transform.position;
						Player.players[i].transform.rotation = shuttle.dummySpider.transform.rotation;
					}
					Player.players[i].gameObject.SetActive(true);
					Player.players[i].thirdPerson.Wakeup();
				}
			}
			Shuttle.instance.moving = false;
			Shuttle.instance.StopJets();
			shuttle.ShowStaticShuttle();
		yield return null;			
		GameEventManager.instance.OnLevelStartScriptFinished();
		Debug.Log( "END OF RESTART LEVEL" );
	}
	
	/// <summary>
	/// Take-off at level end; the camera switches to the take-off view after a fixed 3.5 seconds.
	/// </summary>
	IEnumerator OnEndLevel()
	{
		Debug.Log("Land script end level");
		Shuttle shuttle = Shuttle.instance;
		shuttle.ShowAnimatedShuttle();
		shuttle.booster.Disable();
		Shuttle.instance.moving = true;
		
		SwitchCamera( CameraSequence.CLOSE);
		Player.me.gameObject.SetActive(false);
		shuttle.ShowDummySpider();
		shuttle.TakeOff();
		shuttle.rocketSounds.Play("takeoff");
		
		Debug.Log("land script end level yield");
		yield return new WaitForSeconds(3.5f);
		
		SwitchCamera( CameraSequence.TAKEOFF);
		Debug.Log("land script end level finish");
		
	}
	
	private void OnGUI()
	{
		// Only the host sees the skip button, and only while the landing is playing.
		if(mainIntro && NetworkManager.isMaster && !GameGUIManager.instance.paused && !GameGUIManager.instance.hideGUI)
		{
			GUI.skin = ObjectManager.instance.skin;
			
			if( GUI.Button( GameGUIManager.BottomRightMinusRect( GameGUIManager.instance.skipIntroRect ), GameGUIManager.instance.skipIntroIcon ) )
			{
				GameGUIManager.instance.ClickSound( cameraMAIN.transform.position );
				SkipIntro();
			}
		}
	}
	
	void Update()
	{
		if(!skipIntro && mainIntro && NetworkManager.isMaster && !GameGUIManager.instance.paused && !GameGUIManager.instance.hideGUI )
		{
			if( XInput.GetButtonDown( "Jump" ) || (XInput.GetButtonDown("Skip Dialogue") && !DialogueManager.instance.playing) )
			{
				SkipIntro();
			}
		}
	}
	
	/// <summary>
	/// The skipIntro guard makes repeated calls do nothing. StopAllCoroutines ends the running
	/// intro before OnRestartLevel is started, so the two never run together.
	/// </summary>
	public void SkipIntro()
	{
		if(!skipIntro)
		{
			if(teletyper)
			{
				teletyper.enabled = false;
			}
			StopAllCoroutines();
			mainIntro = false;
			skipIntro = true;
			SwitchCamera( CameraSequence.MAIN);
			Shuttle.instance.anim.Play("idle");
			Shuttle.instance.anim.Sample();
			Shuttle.instance.anim.Stop();
			Shuttle.instance.rocketSounds.Stop();
			Shuttle.instance.StopJets();
			Muzak.instance.DisableDoppler();
			
			StartCoroutine(OnRestartLevel());
			
			// The host forwards the skip so other clients skip as well.
			if(NetworkManager.isMaster && NetworkManager.connected)
			{
				NetworkManager.instance.SkipIntro();
			}
			
			DialogueManager.instance.SkipDialogue();
		}
	}
	
	public void StopIntro()
	{
		StopAllCoroutines();
	}
}
