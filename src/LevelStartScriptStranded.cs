using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Crash-landing intro: a flying shot with a sneeze, an impact shot, then the main camera.
/// </summary>
public class LevelStartScriptStranded : MonoBehaviour
{
	public AudioSource sorrySource;
	public Renderer sneezeSpiderRenderer;
	public Renderer fallingSpiderRenderer;
	public GameObject introShuttle;
	public Camera cameraFlying;
	public Camera cameraMAIN;
	public Camera cameraClose;
	public Camera cameraTakeOff;
	public Camera cameraLevelLoad;
	public GameObject impact;
	public Transform spiderStart;
	public AudioSource sneezeSource;
	public GameObject flyingGroup;
	private List<Animation> flyingGroupAnimations = new List<Animation>();
	
	Teletyper teletyper;
	private Vector3 dummyLocalPosition;
	private Quaternion dummyLocalRotation;
	private bool dummyPoseSaved = false;

	
	/// <summary>
	/// ATCHOUM is the flying shot; IMPACT has no camera of its own and is shown by activating the
	/// impact object.
	/// </summary>
	enum CameraSequence
	{
		ATCHOUM,
		IMPACT,
		MAIN,
		CLOSE,
		TAKEOFF,
		LEVELLOAD
	};
	
	void SwitchCamera( CameraSequence sequence)
	{
		Debug.Log("switching camera to ............ "+sequence);
		cameraFlying.gameObject.SetActive( sequence == CameraSequence.ATCHOUM );
		impact.SetActive( sequence == CameraSequence.IMPACT );
		cameraMAIN.gameObject.SetActive( sequence == CameraSequence.MAIN );
		cameraClose.gameObject.SetActive( sequence == CameraSequence.CLOSE );
		cameraTakeOff.gameObject.SetActive( sequence == CameraSequence.TAKEOFF );
		if( cameraLevelLoad )
		{
			cameraLevelLoad.gameObject.SetActive( sequence == CameraSequence.LEVELLOAD );
		}
		
		Muzak.instance.DisableDoppler();
	}
	
	void Awake()
	{
		teletyper = GetComponent<Teletyper>();
		if(teletyper)
			teletyper.enabled = false;
			
			
		// Every animation under flyingGroup is held at its first frame so the group sits in its
		// start pose until the intro plays.
		flyingGroupAnimations = new List<Animation>(flyingGroup.GetComponentsInChildren<Animation>());
		flyingGroupAnimations.ForEach(a =>{
			a.Play();
			a.Sample();
			a.Stop();
		});
	}
	
	public void DisableAllCameras()
	{
		cameraFlying.gameObject.SetActive( false );
		impact.gameObject.SetActive( false );
		cameraMAIN.gameObject.SetActive( true );
		cameraMAIN.enabled = false; //Enable by teletyper before text is displayed to reduce fez's
		cameraClose.gameObject.SetActive( false );
		cameraTakeOff.gameObject.SetActive( false );
		if( cameraLevelLoad )
		{
			cameraLevelLoad.gameObject.SetActive( false );
		}
		
	}
	
	/// <summary>
	/// Before the intro starts, fog is off and the intro shuttle hidden. The falling and sneezing
	/// spiders take the local player's colour and decal if that player already exists.
	/// </summary>
	void OnLevelReady()
	{
		Shuttle shuttle = Shuttle.instance;
		
		shuttle.HideDummySpider();
		shuttle.moving = true;

		RenderSettings.fog = false;
		introShuttle.SetActive(false);
		
		if(cameraLevelLoad)
		{
			SwitchCamera( CameraSequence.LEVELLOAD);
		}
		else
		{
			SwitchCamera( CameraSequence.ATCHOUM);
			
			
		}

		cameraFlying.GetComponent<Shake>().enabled = false;
		cameraFlying.animation.Stop();	
		
		if(Player.me)
		{
			sneezeSpiderRenderer.material.SetColor("_Color", Player.me.skinColour);
			sneezeSpiderRenderer.material.SetTexture("_DecalTex", Player.me.skinDecal);
			fallingSpiderRenderer.material.SetColor("_Color", Player.me.skinColour);
			fallingSpiderRenderer.material.SetTexture("_DecalTex", Player.me.skinDecal);
		}
	}
	
	private bool mainIntro = false;
	private bool skipIntro = false;
	IEnumerator OnStartLevel()
	{
		
		if(skipIntro)
		{
			SkipIntro();
		}
		else
		{
			// Unlike OnLevelReady, Player.me is used here without a null check.
			sneezeSpiderRenderer.material.SetColor("_Color", Player.me.skinColour);
			sneezeSpiderRenderer.material.SetTexture("_DecalTex", Player.me.skinDecal);
			fallingSpiderRenderer.material.SetColor("_Color", Player.me.skinColour);
			fallingSpiderRenderer.material.SetTexture("_DecalTex", Player.me.skinDecal);
			introShuttle.SetActive(true);
			sneezeSource.Play();
			mainIntro = true;
			Shuttle shuttle = Shuttle.instance;
			shuttle.HideDummySpider();
			shuttle.moving = true;
			RenderSettings.fog = false;
					
			SwitchCamera( CameraSequence.ATCHOUM);
			
			cameraFlying.GetComponent<Shake>().enabled = true;

			flyingGroupAnimations.ForEach(a=>{
				a.Play();
			});

			for(int i=0;i<Player.players.Count;i++)
				if(Player.players[i])
					{
						Player.players[i].transform.position = spiderStart.position;
						Player.players[i].transform.rotation = spiderStart.rotation;
						Player.players[i].gameObject.SetActive(false);
					}
			// The dummy's local pose is saved so OnEndLevel can put it back in the shuttle after
			// restarts have moved it.
			dummyLocalPosition = shuttle.dummySpider.transform.localPosition;
			dummyLocalRotation = shuttle.dummySpider.transform.localRotation;
			
			
			yield return null;
			if(teletyper)
				teletyper.enabled = true;
			
			// The flying shot lasts as long as the flying camera's clip; fog comes back for the
			// impact shot.
			yield return new WaitForSeconds(cameraFlying.animation.clip.length);
			
			
			RenderSettings.fog = true;
			SwitchCamera( CameraSequence.IMPACT);
			yield return new WaitForSeconds(impact.animation.clip.length);

			
			SwitchCamera( CameraSequence.MAIN);
			MouseOrbitAndZoomCamera.instance.Snap();
			
			skipIntro = true;
			mainIntro = false;
			
			shuttle.HideDummySpider();
			
			for(int i=0;i<Player.players.Count;i++){
				if(Player.players[i])
				{
					Player.players[i].gameObject.SetActive(true);
					Player.players[i].thirdPerson.Wakeup();
				}
			}
						
			// skippable begins
			Shuttle.instance.StopJets();
			shuttle.moving = false;
			shuttle.ShowStaticShuttle();
			// The sorry clip plays one second after the shuttle turns static, inside the skippable
			// part, so a skip at that point cuts it.
			yield return new WaitForSeconds(1);
			sorrySource.Play();
			
			if(teletyper)
				teletyper.enabled = false;
			// skippable ends
			
			GameEventManager.instance.OnLevelStartScriptFinished();
			// Reports the finished intro to the network manager as well as to the game event
			// manager.
			NetworkManager.instance.IntroFinished();
			
			XPlayerPrefs.SetInt( "levelintro-" + Application.loadedLevelName, 1 );
		}
	}
	
	/// <summary>
	/// The first yield defers the work one frame, so it does not run inside the SkipIntro call. The
	/// local player's current spot becomes the gathering point: the dummy is posed there and
	/// players who have not reconnected are moved to it.
	/// </summary>
	IEnumerator OnRestartLevel()
	{
		yield return null;
		SwitchCamera( CameraSequence.MAIN);
		skipIntro = true;
		mainIntro = false;
		Shuttle shuttle = Shuttle.instance;
		shuttle.booster.Enable();
		shuttle.ShowStaticShuttle();
		shuttle.moving = true;
		if(teletyper)
			teletyper.enabled = false;
		
		GameObject player = Player.me.gameObject;
		// Saved local pose is taken here only once, before the dummy is first moved to the player.
		if(!dummyPoseSaved)
		{
			dummyLocalPosition = shuttle.dummySpider.transform.localPosition;
			dummyLocalRotation = shuttle.dummySpider.transform.localRotation;
			dummyPoseSaved = true;
		}
		shuttle.dummySpider.transform.position = player.transform.position;
		shuttle.dummySpider.transform.rotation = player.transform.rotation;
		shuttle.ShowDummySpider();
		
		player.SetActive(false);
		
		
		MouseOrbitAndZoomCamera.instance.Snap();
		shuttle.HideDummySpider();
		for(int i=0;i<Player.players.Count;i++){
				if(Player.players[i])
				{
					if(!Player.players[i].reconnected)
					{
						Player.players[i].transform.position = player.transform.position;
						Player.players[i].transform.rotation = player.transform.rotation;
					}
					Player.players[i].gameObject.SetActive(true);
					Player.players[i].thirdPerson.Wakeup();
				}
			}
			shuttle.moving = false;
			Shuttle.instance.StopJets();
		NetworkManager.instance.IntroFinished();
		yield return null;			
		GameEventManager.instance.OnLevelStartScriptFinished();
	}
	
	IEnumerator OnEndLevel()
	{
		Shuttle shuttle = Shuttle.instance;
		shuttle.ShowAnimatedShuttle();
		shuttle.booster.Disable();
		Shuttle.instance.moving = true;
		
		SwitchCamera( CameraSequence.CLOSE);
		if(Player.me)
			Player.me.gameObject.SetActive(false);
		shuttle.ShowDummySpider();
		// Puts back the saved seated pose so the dummy takes off from inside the shuttle.
		shuttle.dummySpider.transform.localPosition = dummyLocalPosition;
		shuttle.dummySpider.transform.localRotation = dummyLocalRotation;
		shuttle.TakeOff();
		shuttle.rocketSounds.Play("takeoff");
		
		yield return new WaitForSeconds(3.5f);
		
		SwitchCamera( CameraSequence.TAKEOFF);
		yield return new WaitForSeconds(1);
	}
	
	private void OnGUI()
	{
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
	/// Same guard and order as the landing script. Dialogue is skipped before the network message
	/// here rather than after it.
	/// </summary>
	public void SkipIntro()
	{
		if(!skipIntro)
		{
			StopAllCoroutines();
			mainIntro = false;
			skipIntro = true;
			SwitchCamera( CameraSequence.MAIN);
			if(teletyper)
				teletyper.enabled = false;
			Shuttle.instance.anim.Play("idle");
			Shuttle.instance.anim.Sample();
			Shuttle.instance.anim.Stop();
			Shuttle.instance.rocketSounds.Stop();
			Shuttle.instance.StopJets();
			Muzak.instance.DisableDoppler();
			StartCoroutine(OnRestartLevel());
			DialogueManager.instance.SkipDialogue();
			if(NetworkManager.isMaster && NetworkManager.connected)
			{
				NetworkManager.instance.SkipIntro();
			}
		}
	}
	
	public void StopIntro()
	{
		StopAllCoroutines();
	}
	
}
