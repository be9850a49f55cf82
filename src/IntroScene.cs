/*
 * Runs the title screen. Awake switches off the campaign map and level, strips network views from
 * the backdrop, reads Steam launch arguments once per process and starts a Steam validity check.
 * Start asks LoginRegisterManager for authentication, and the offline and online callbacks set the
 * static canLoadSteam flag. DoShowUI waits on that flag, and on any pending DLC notice, before it
 * raises the title and the settings button. Title buttons reach OnClick as strings, which route to
 * the tutorial, campaign map, co-op lobby, login or registration flows. OnGUI draws blocking
 * overlays and the reused pause menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

[ExecuteInEditMode]
public class IntroScene : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake only while playing; Reinitialise re-enables the component through this
	/// reference.
	/// </summary>
	public static IntroScene instance = null;

	public GUISkin skin;
	public string buildDateStamp;
	public Transform customiseCameraTarget;
	public Transform normalCameraTarget;
	public GameObject sceneObjectContainer;
	
	public string linkMsg = "More from Selnevan";
	public string linkURL = "www.selnevan.example";
    public string greenlightURL = "http://steamcommunity.com/sharedfiles/filedetails/?id=124474874";

	public string[] fakeCommandLineArgs;
	/// <summary>
	/// Static, so it outlives scene reloads and the launch arguments are parsed once per process.
	/// </summary>
	static bool commandLineProcessed;
	/// <summary>
	/// Set in Awake when a Loader exists; Update calls title.Show once Loader.instance becomes
	/// null.
	/// </summary>
	bool animWaiting;

	public string creditsLevelName;
	public Object creditsLevel;
	public bool requireLogin;
	bool hideCDKey;
	/// <summary>
	/// Name of the pending DLC or purchase notice, or empty for none. While it is non-empty,
	/// DoShowUI stalls and OnGUI draws the notice.
	/// </summary>
	string showDLCDandPurchaseMessage = string.Empty;
	
	/// <summary>
	/// One notice entry. Its name also forms the "BetaBackerThanksSeen " pref key, so an
	/// acknowledged notice is skipped on later runs.
	/// </summary>
	[System.Serializable]
	public class MessageForDLCAndDatePurchase
	{
		public string name;
		public string message;
		public SteamManager.DLCid DLCid;
		public SteamManager.ReleaseDate releaseDate;
		public Texture2D betaBonusIcon;
	}

	DepthOfFieldScatter dofScatter;
	/// <summary>
	/// Static gate that DoShowUI waits on. It is set by both auth callbacks, or in Start for a demo
	/// without registration or Steam.
	/// </summary>
	static bool canLoadSteam = false;
	/// <summary>
	/// Records a failed offline check, so that a later online success stores the Steam ID and
	/// unlocks NNManager's fixed mode.
	/// </summary>
	private bool offlineFail = false;

	public MessageForDLCAndDatePurchase[] messageForDLCAndDatePurchases;

	public TitleAnimation title;

	string cdKey = string.Empty;

	internal bool loginToMultiplayer = false;

	bool showMenu;

	Vector2 patchScroll = new Vector2(0, 0);

	internal string cdkey = string.Empty;

	delegate void ClickDelegate(string str);

	bool lastBlur;
	bool checkingUpdate;
	bool updateKeyError;
	string downloadFilePath = string.Empty;
	bool downloadingUpdate;
	bool downloadComplete;
	float downloadProgress;

	Camera mainCamera;

	void Awake()
	{
		// ExecuteInEditMode runs Awake, Start and Update in the editor as well, so the runtime
		// setup is skipped there.
		if(!Application.isPlaying) return;
		
		instance = this;
		useGUILayout = false;
		skin = ObjectManager.instance.skin;
		
		// Override the social interface
		Social.Active = WebSocial.instance;

		CampaignMap.instance.enabled = false;
		Level.instance.enabled = false;
		GameGUIManager.instance.hideGUI = true;
		GameGUIManager.instance.CheckPreferences();
		NetworkManager.timeScale = 1.0f;
		
		CustomiseManager.instance.LoadCustomisation();
		// Removes every PhotonView component under sceneObjectContainer while leaving their
		// GameObjects in place; Unity applies Destroy at the end of the frame.
		PhotonView[] deleteTheseViews = sceneObjectContainer.GetComponentsInChildren<PhotonView>();
		for(int i = 0; i < deleteTheseViews.Length; i++) Destroy(deleteTheseViews[i]);

		Debug.Log("STEAM: "+SteamManager.STEAM_ENABLED);
		if(SteamManager.STEAM_ENABLED)
		{
			if(!commandLineProcessed)
			{
				commandLineProcessed = true;
				string[] args = System.Environment.GetCommandLineArgs();
				// Stops one short so args[i+1] is always in range. For args {exe,
				// "+connect_lobby", "123"}, i runs 0..1 and i=1 stores "123"; either flag given as
				// the last argument is ignored.
				for(int i = 0; i < args.Length-1; i++) // not interested in last one!
				{
					if(args[i] == "+connect_lobby")
					{
						SteamManager.autoJoinLobby = args[i+1];
					}
					
					if(args[i] == "+disable_gamepad")
					{
						XInput.disableGamepad = true;
						PlayerPrefs.SetInt("disableGamepad", 1);
					}
				}
			}

			Debug.Log("CHECK FOR VALID STEAM COROUTINE!");
			StartCoroutine(CheckForValidSteam());
		}

		// Already connected at load: go straight to the lobby, unless a Steam lobby auto-join is
		// pending.
		if(NetworkManager.connected)
		{
			if(!SteamManager.STEAM_ENABLED || string.IsNullOrEmpty(SteamManager.autoJoinLobby))
				DoMultiplayer();
		}

		CheckMonstersShown();
		
		// With a Loader present, the title animation is reset and held until Update sees the
		// Loader gone.
		if(Loader.instance)
		{
			title.Reset();
			animWaiting = true;
		}

		CustomCursor.fixedCursor = true;
	}

	public void Reinitialise()
	{
		instance.enabled = true;
		CustomCursor.fixedCursor = false;
		
		ShowTitle();
	}

	IEnumerator CheckForValidSteam()
	{
		yield return new WaitForSeconds(0.5f);	// to ensure SteamManager is initialized and Callbacks run, don't ask?
		// On failure the STEAM_ERROR screen is locked with fixedMode, which also blocks ShowMenu
		// and HideMenu, then the application quits ten seconds later.
		if(!SteamManager.CheckForValidSteam())
		{
			NNManager.instance.SetMode(NNMODE.STEAM_ERROR);
			NNManager.instance.fixedMode = true;
			yield return new WaitForSeconds(10);
			Application.Quit();
		}
	}

	void Start()
	{
		if(!Application.isPlaying) return;

		cdKey = XPlayerPrefs.GetString("Product Key", string.Empty);
		if(cdKey != string.Empty) hideCDKey = true;
		
		// For example, build number "42" and stamp "X" give "42/X", or "DEMO 42/X" in a demo.
		buildDateStamp = WebSocialConfig.instance.buildNumber + "/" + buildDateStamp;
		if(WebSocialConfig.instance.isDemo) buildDateStamp = "DEMO " + buildDateStamp;

		// A demo without registration drops any stored user and skips authentication; with Steam
		// enabled, canLoadSteam keeps its previous static value.
		if(WebSocialConfig.instance.isDemo && !WebSocialConfig.instance.registerInDemo)
		{
			if(XPlayerPrefs.HasKey("lastUserName"))
			{
				Debug.Log("DEMO FORCE LOGOUT");
				WebSocial.instance.ClearUserData();
			}
			// Without Steam there is no sign-in to wait for.
			if(!SteamManager.STEAM_ENABLED) canLoadSteam = true;
		}
		else
		{
			LoginRegisterManager.instance.CheckAuthentication(OfflineAuthCallback, OnlineAuthCallback);
		}

		GameGUIManager.instance.enabled = false; // A custom pause menu will be used
		
		Level.instance.IntroStarted(); // if we've started, we're not the main menu!
		
		dofScatter = Camera.main.GetComponent<DepthOfFieldScatter>();
		if(dofScatter) dofScatter.focalTransform = normalCameraTarget;
		
		// With an overlay pending, the title flow is skipped; the overlay's OK button in OnGUI
		// later calls SetupCallbacks and ShowUI(0) itself.
		if(NetworkManager.kickedFromServer || NetworkManager.connectionFail || showDLCDandPurchaseMessage != string.Empty)
		{
			HideAllUI();
			return;
		}


		SetupCallbacks(); // callbacks must be set even if not default mode, for logo intro and others
		
		// While the Loader is active, the UI stays hidden; OnlineAuthCallback also skips ShowTitle
		// in that case.
		if(Loader.instance && Loader.instance.gameObject.activeInHierarchy)
		{
			// hold ui off until intro plays
		}
		else
		{
			if(LevelManager.instance.showLoadProgress)	// i.e. loading level from level select
			{
				ShowUI(1f);		// afford time to scroll the player view
			}
			else
			{
				// show pretty much immediately?
				ShowUI(0.1f);
			}
		}
	}


	/// <summary>
	/// Invoked half a second after a failed offline check. If no auth success has set canLoadSteam
	/// by then, NN shows nothing and is locked.
	/// </summary>
	void SteamOfflineHoldingMode()
	{
		if(!canLoadSteam)
		{
			NNManager.instance.SetMode(NNMODE.NONE);
			NNManager.instance.fixedMode = true;	// do SteamManager .OnAuthOffline show error eventually,
		}
	}

	void OfflineAuthCallback(bool b)
	{
		// have to do this here too, else won't appear in offline mode
		if(!b && SteamManager.STEAM_ENABLED && !Loader.instance)
		{
			Invoke("SteamOfflineHoldingMode", 0.5f);
		}

		// The offline result sets the gate directly; OnlineAuthCallback can still raise it to true
		// later.
		canLoadSteam = b;
		offlineFail = !b;
		if(SteamManager.STEAM_ENABLED)
		{
			SteamManager.instance.CheckAutoJoin();
		}
	}

	void OnlineAuthCallback(bool b)
	{
		Debug.Log ("ONLINE CALLBACK: " + b);
		if(SteamManager.STEAM_ENABLED)
		{
			if(b)
			{
				canLoadSteam = b;
				// Only after an offline failure is the Steam ID written to prefs and the lock from
				// SteamOfflineHoldingMode released.
				if(offlineFail)
				{
					// necessary to match user to user prefs
					XPlayerPrefs.SetString("lastSteamID", SteamManager.SteamInterface.User.GetSteamID().AsUInt64.ToString());
					XPlayerPrefs.Save();
					NNManager.instance.fixedMode = false;
				}
				if(!Loader.instance || !Loader.instance.gameObject.activeInHierarchy)
				{
					// moved setup callbacks to always run, so that they will work once ShowUI passes the 0.1s guard above
					NNManager.instance.SetMode(NNMODE.TITLE);
					ShowTitle();
				}

				// Do this check here so that we've done .OnAuthenticationResponse
				for (int i = messageForDLCAndDatePurchases.Length-1; i >= 0; i--)
				{
					// Walks from last to first, so when several entries qualify,
					// showDLCDandPurchaseMessage ends holding the lowest-index one.
					MessageForDLCAndDatePurchase mm = messageForDLCAndDatePurchases[i];
					// Written as 1 by the OK button in OnGUI, so an acknowledged entry never
					// blocks the UI again.
					if(XPlayerPrefs.GetInt("BetaBackerThanksSeen "+mm.name, 0) >= 1)
						continue;
					if(SteamManager.DLC(mm.DLCid) || SteamManager.IsPurchasedBefore(mm.releaseDate))
					{
						showDLCDandPurchaseMessage = mm.name;
						HintManager.instance.SetHint(mm.name, mm.message, mm.betaBonusIcon);
					}
				}
			}
			else
			{
				// fixedMode is dropped around SetMode, then reinstated, so the error screen stays
				// locked until QuitGame runs ten seconds later.
				NNManager.instance.fixedMode = false;	// unlock fixed mode
				NNManager.instance.SetMode(NNMODE.STEAM_ERROR);
				NNManager.instance.fixedMode = true;
				Invoke("QuitGame", 10);
			}
		}
	}

	void QuitGame()
	{
		Application.Quit();
	}

	public IEnumerator OnDisconnect()
	{
		Debug.Log(" INTRO ON DISCONNECT");
		
		// Waits one frame before hiding the title and NN.
		yield return null;
		
		Debug.Log("TIME TO HIDE THE UI");
		
		HideAllUI();
	}
	
	void SetupCallbacks()
	{
		// Handlers are attached with +=, so clearing first keeps repeated calls from Start, the
		// overlays and the DLC OK button from stacking duplicate OnClick calls.
		NNTitle.instance.ClearCallbacks();
		NNTitle.instance.zooAction += delegate()
		{
			OnClick("bestiary");
		};
		NNTitle.instance.loginAction += delegate()
		{
			OnClick("log in");
		};
		NNTitle.instance.logoutAction += delegate()
		{
			OnClick("log out");
		};
		NNTitle.instance.playAction += delegate()
		{
			OnClick("play");
		};
		NNTitle.instance.coopAction += delegate()
		{
			OnClick("coop");
		};
	}

	public void HideAllUI()
	{
		HideTitle();
		NNManager.instance.SetMode(NNMODE.NONE);
	}

	public void ShowUI(float delay)
	{
		if(showMenu) HideMenu();

		// A delay of zero or less calls _ShowUI at once, skipping the canLoadSteam and DLC-notice
		// waits in DoShowUI.
		if(delay > 0)
		{
			StartCoroutine( DoShowUI(delay) );
		}
		else
		{
			_ShowUI();
		}
	}
	
	IEnumerator DoShowUI(float delay)
	{
		// Uses real time, so the delay ignores time scale. ShowUI(0.1f) waits at least 0.1s, then
		// for auth, then for any notice to be dismissed.
		float target = Time.realtimeSinceStartup + delay;
		while(Time.realtimeSinceStartup < target) yield return null;
		
		// Let auth callback do this
		while(!canLoadSteam) yield return null;
		
		while(showDLCDandPurchaseMessage != string.Empty) yield return null;
	
		_ShowUI();
	}

	void _ShowUI()
	{
		// Cleared before adding, so the settings button carries a single ShowMenu handler.
		NNSettingsButton.instance.ClearCallbacks();
		NNSettingsButton.instance.settingsAction += ShowMenu;

		// Switches to the title only from LOGO_INTRO or NONE; other modes, such as the Steam error
		// screen, stay as they are.
		if(NNManager.instance.mode == NNMODE.LOGO_INTRO || NNManager.instance.mode == NNMODE.NONE)
		{
			NNManager.instance.SetMode(NNMODE.TITLE);
			ShowTitle();
		}
	}

	void Update()
	{
		if(!Application.isPlaying) return;

		if (XInput.inputType != XInput.InputType.TOUCH)
		{
			// Each press opens the menu, or closes credits if they are open, or else closes the
			// menu. Touch input skips this handling.
			if (XInput.GetKeyDown(KeyCode.Escape) || XInput.GetButtonDown("Pause"))
			{
				if(!showMenu) ShowMenu();
				else if (GameGUIManager.instance.showCredits) GameGUIManager.instance.showCredits = false;
				else HideMenu();
			}
		}

		if(animWaiting && !Loader.instance)
		{
			title.Show();
			animWaiting = false;
		}

		if(showMenu)
		{
			// GameGUIManager was disabled in Start, so its Update is driven from here while the
			// menu is open.
			if (!GameGUIManager.instance.enabled) GameGUIManager.instance.Update();
		}
		else if (XInput.inputType == XInput.InputType.GAMEPAD)
		{
			// ensure play button selected always by default
			if (UICamera.selectedObject == null) UICamera.selectedObject = NNTitle.instance.playButton;
		}
		else
		{
			// reset it?
			UICamera.selectedObject = null;
		}
	}

	public void ShowMenu()
	{
		// While NNManager is in fixed mode, the pause menu cannot be opened over a locked screen.
		if(!NNManager.instance.fixedMode)
		{
			showMenu = true;
			
			// The current blur is saved so HideMenu can restore it instead of switching it off.
			lastBlur = SetCameraFX.blurEffect;
			SetCameraFX.SetBlur(true);
			
			NNTitle.instance.Hide ();
			
			// Hack because we're reusing the GameGUIManager functions below
			GameGUIManager.instance.paused = true;
			GameGUIManager.instance.hideMenuCallback = HideMenu;

			Muzak.instance.OnPause();
			GameEventManager.instance.OnPause();
		}
	}
	
	public void HideMenu()
	{
		if(!NNManager.instance.fixedMode)
		{
			showMenu = false;
			
			SetCameraFX.SetBlur(lastBlur);
			
			NNTitle.instance.Show ();
	
			GameGUIManager.instance.paused = false;
			GameGUIManager.instance.hideMenuCallback = null;
			
			// Flushes XPlayerPrefs each time the menu closes.
			XPlayerPrefs.Save();

			Muzak.instance.OnUnPause();
			GameEventManager.instance.OnUnPause();
		}
	}
	
	public void SkipToStart()
	{
		// Guest login makes later "play" and "coop" presses skip the registration prompt.
		WebSocial.guestLogin = true;
		
		SetCameraFX.SetBlur(true);
		
		// Disabling the component stops its Update and OnGUI while the tutorial loads.
		enabled = false;
		LoadTutorial();
	}

	void LoadTutorial()
	{
		SetCameraFX.SetBlur(false);
		
		CampaignMap.instance.enabled = true;
		CampaignMap.instance.ClearPrevious();
		CampaignMap.instance.Initialise(false);
		ResearchResourceManager.instance.Initialise();
		
		NNManager.instance.SetMode(NNMODE.NONE);

		// The level load runs one second later through Invoke.
		Invoke("DoLoadTutorial", 1);
	}

	void DoLoadTutorial()
	{
		LevelManager.instance.LoadTutorial();
	}
	
	public void RegisterToStart()
	{
		NNTitle.instance.OnLogin(Social.localUser.userName);
		NNManager.instance.SetMode(NNMODE.NONE);
		enabled = false;
		SetCameraFX.SetBlur(true);
		LoadTutorial();
	}

	public void RegisterToCoop()
	{
		NNTitle.instance.OnLogin( Social.localUser.userName );
		DoMultiplayer();
	}

	public void SkipToCoop()
	{
		WebSocial.guestLogin = true;
		DoMultiplayer();
	}
	
	public void CancelRegister()
	{
		SetCameraFX.SetBlur(false);
		NNTitle.instance.Show();
	}
	
	public void LoginComplete()
	{
		Debug.Log("WOOT LOGIN COMPLETE");
		ResearchResourceManager.instance.Initialise();
		
		SetCameraFX.SetBlur(false);
		
		NNTitle.instance.OnLogin( Social.localUser.userName );
		
		NNManager.instance.SetMode(NNMODE.TITLE);
	}
	
	public void CancelLogin()
	{
		SetCameraFX.SetBlur(false);
		NNManager.instance.SetMode(NNMODE.TITLE);
	}
	
	public void OnClick(string eventName)
	{
		switch(eventName)
		{
			case "connection lost":
				GameGUIManager.instance.ClickSound();
				// Clearing the flag first stops OnGUI drawing this overlay. The title callbacks
				// are then rebuilt, and the UI is shown at once unless a Loader exists.
				NetworkManager.connectionFail = false;
				NetworkManager.instance.Disconnect();
				
				SetupCallbacks();
				
				if(!Loader.instance)	// hack to remove gui if was triggered by loader.cs before gui loaded
					ShowUI(0);
				
			break;
			case "connection kicked":
				GameGUIManager.instance.ClickSound();
				NetworkManager.kickedFromServer = false;
				NetworkManager.instance.Disconnect();
				
				SetupCallbacks();
				
				if(!Loader.instance)	// hack to remove gui if was triggered by loader.cs before gui loaded
					ShowUI(0);
				
			break;
			case "show key info":
				GameGUIManager.instance.ClickSound();
				Application.OpenURL(WebSocialConfig.instance.server+"buy/key");
			break;
			case "dev reset playerprefs":
				GameGUIManager.instance.ClickSound();
				// Wipes all prefs, logs out and restores default customisation, then returns.
				XPlayerPrefs.DeleteAll();
				XPlayerPrefs.Save();
				WebSocial.instance.Logout();
				CustomiseManager.instance.SetDefaultCustomisation();
				return;
			case "skip registration":
				break;
			case "play":
				// For example, non-demo, no guest login, Steam off and tutorial unfinished opens
				// the registration dialog with register, skip and cancel callbacks. With Steam on,
				// the tutorial starts directly; a finished tutorial goes to the campaign map.
				bool tut = !LevelManager.instance.CompletedTutorial();
				if (WebSocialConfig.instance.isDemo && !WebSocialConfig.instance.registerInDemo)
				{
					if (tut) SkipToStart();
					else ShowCampaignMap();
				}
				else if(WebSocial.guestLogin)
				{
					if (tut) SkipToStart();
					else ShowCampaignMap();
				}
				else if(tut)
				{
					if (SteamManager.STEAM_ENABLED)
					{
						SkipToStart();
					}
					else
					{
						SetCameraFX.SetBlur(true);
						LoginRegisterManager.instance.Register(RegisterToStart, SkipToStart, CancelRegister);
					}
				}
				else
				{
					ShowCampaignMap();
				}
				
				break;
			case "start new game":
				LoginRegisterManager.instance.Register(RegisterToStart, SkipToStart, CancelRegister);
				break;
			case "start demo":
				ShowCampaignMap();
				break;
			case "continue game":
				ShowCampaignMap();
				break;
			case "demo buy":
				WebSocial.instance.OpenDemoBuyPage();
				break;
			case "coop":
				// A demo opens the buy page; an authenticated user or a guest goes to the lobby;
				// otherwise registration follows, with co-op callbacks.
				if(WebSocialConfig.instance && WebSocialConfig.instance.isDemo)
				{
					WebSocial.instance.OpenDemoBuyPage();
				}
				else if (WebSocial.instance.localUser != null && WebSocial.instance.localUser.authenticated)
				{
					DoMultiplayer();
				}
				else if(WebSocial.guestLogin)
				{
					DoMultiplayer();
				}
				else
				{
					SetCameraFX.SetBlur(true);
					LoginRegisterManager.instance.Register(RegisterToCoop, SkipToCoop, CancelRegister);
				}
				break;
			case "bestiary":
				NNTitle.instance.Hide();
				LevelManager.instance.LoadBestiary();
				break;
			case "log out":
				WebSocial.instance.Logout();
				CustomiseManager.instance.ResetCustomisation();
				break;
			case "log in":
				SetCameraFX.SetBlur(true);
				LoginRegisterManager.instance.Login(LoginComplete, CancelLogin);
				break;
			case "quit":
				PlayerPrefs.Save();
				Application.Quit();
				break;
			case "website url":
				Analytics.instance.Event("website-link-click");
                GameGUIManager.instance.ClickSound();
                Application.OpenURL ("http://" + linkURL);
				break;
            case "greenlight url":
                Analytics.instance.Event("greenlight-link-click");
                GameGUIManager.instance.ClickSound();
                Application.OpenURL(greenlightURL);
                break;
		}
	}

	void OnGUI()
	{
		// Draws nothing unless an overlay is due. Precedence is connection failure, kick, DLC
		// notice, then pause menu.
		if(NetworkManager.connectionFail || NetworkManager.kickedFromServer || showMenu || showDLCDandPurchaseMessage != string.Empty)
		{
			GUI.skin = skin;
			
			// dim background
			GUI.color = new Color(0, 0, 0, 0.1f);
			
			GUI.color = Color.white;
			
			if(NetworkManager.connectionFail)
			{
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GameGUIManager.instance.pauseBlackOutTex);
				
				// Sizes scale by XGUI.gscale. At scale 1 on 1920x1080, the label is 600x64 at
				// (660, 476) and the OK button 200x64 at (860, 604).
				GUI.Label(new Rect(Screen.width/2-300*XGUI.gscale, Screen.height/2-64*XGUI.gscale, 600*XGUI.gscale, 64*XGUI.gscale), "Connection error: "+NetworkManager.connectionFailMessage+"\n("+PhotonHandler.lastErrorMessage+")", GUI.skin.GetStyle("credits title"));
				// Gamepad Menu Select or Menu Close also dismisses the overlay.
				if(GUI.Button(new Rect(Screen.width/2-100*XGUI.gscale, Screen.height/2+64*XGUI.gscale, 200*XGUI.gscale, 64*XGUI.gscale), "OK") || XInput.GetButtonDown("Menu Select") || XInput.GetButtonDown("Menu Close"))
				{
					OnClick("connection lost");
				}
			}
			else if(NetworkManager.kickedFromServer)
			{
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GameGUIManager.instance.pauseBlackOutTex);
				
				GUI.Label(new Rect(Screen.width/2-300*XGUI.gscale, Screen.height/2-64*XGUI.gscale, 600*XGUI.gscale, 64*XGUI.gscale), NetworkManager.kickerName+" kicked you from the game", GUI.skin.GetStyle("credits title"));
				if(GUI.Button(new Rect(Screen.width/2-100*XGUI.gscale, Screen.height/2, 200*XGUI.gscale, 64*XGUI.gscale), "OUCH!") || XInput.GetButtonDown("Menu Select") || XInput.GetButtonDown("Menu Close"))
				{
					OnClick("connection kicked");
				}
			}
			else if(showDLCDandPurchaseMessage != string.Empty)
			{
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GameGUIManager.instance.pauseBlackOutTex);
				HintManager.instance.DrawHintGUI();
				
				if(GUI.Button(new Rect(Screen.width/2-100*XGUI.gscale, Screen.height-200*XGUI.gscale, 200*XGUI.gscale, 64*XGUI.gscale), "OK") || XInput.GetButtonDown("Menu Select") || XInput.GetButtonDown("Menu Close"))
				{
					SetupCallbacks();
					
					if(!Loader.instance)	// hack to remove gui if was triggered by loader.cs before gui loaded
						ShowUI(0);
					
					// Marks this notice as seen; clearing the name next releases DoShowUI and
					// stops this overlay.
					XPlayerPrefs.SetInt("BetaBackerThanksSeen "+showDLCDandPurchaseMessage, 1);
					
					showDLCDandPurchaseMessage = string.Empty;
				}
			}
			else if(showMenu)
			{
				GameGUIManager.instance.DrawMenu(HideMenu);
			}
		}
	}

	void ShowCampaignMap()
	{
		// Drops any network session, disables this screen and prepares the campaign map, then
		// loads level select after NNTitle.hideTime.
		if(NetworkManager.connected)
			NetworkManager.instance.Disconnect();

		enabled = false;
		
		NNTitle.instance.Hide();
		HideTitle();
		NNChat.instance.SetAutoOpen(false);
		
		CampaignMap.instance.enabled = true;
		CampaignMap.instance.ClearPrevious();
		CampaignMap.instance.Initialise();
		ResearchResourceManager.instance.Initialise();
		
		Invoke("DoCampaignMap", NNTitle.instance.hideTime);
	}
	
	void DoCampaignMap()
	{
		LevelManager.instance.LoadLevelSelect();
	}

	void HideTitle()
	{
		title.Hide();
	}

	void ShowTitle()
	{
		Debug.Log("SHOW TITLE");

		title.Show();
	}

	/// <summary>
	/// Hands control to the co-op lobby, passing UnDoMultiplayer as the callback that returns to
	/// the title.
	/// </summary>
	public void DoMultiplayer()
	{
		HideTitle();
		enabled = false;
		
		SetCameraFX.SetBlur(true);
		CampaignMap.instance.enabled = true;
		NNChat.instance.SetAutoOpen(true);
		NetworkManager.instance.photonView.enabled = true;

		CampaignMap.instance.ShowMultiplayerLobby(UnDoMultiplayer);
	}
	
	void UnDoMultiplayer()
	{
		// Re-enables this component, restores the title and blur, and closes the network session.
		enabled = true;
		
		ShowTitle();
		NNManager.instance.SetMode(NNMODE.TITLE);
		SetCameraFX.SetBlur(false);
		
		NetworkManager.instance.Disconnect();
	}
	
	[System.Serializable]
	public class ShowMonster
	{
		public Item monster;
		public GameObject activate;
	}
	
	[System.Serializable]
	public class ShowTurret
	{
		public TurretAI turret;
		public GameObject activate;
	}

	public ShowMonster[] monsters;
	public PlayerPet[] pets;
	public ShowTurret[] turrets;

	/// <summary>
	/// Shows each backdrop monster only if its species is not new, and each turret only if
	/// researched. Null entries or those with no monster or turret are skipped.
	/// </summary>
	public void CheckMonstersShown()
	{
		foreach(ShowMonster sm in monsters)
		{
			if(sm != null && sm.monster)
			{
				if(LevelManager.instance.IsNewSpecies(sm.monster.friendlyName))
				{
					sm.activate.SetActive(false);
				}
				else
				{
					sm.activate.SetActive(true);
				}
			}
		}

		foreach(ShowTurret sm in turrets)
		{
			if(sm != null && sm.turret)
			{
				if(!ResearchResourceManager.instance.IsResearchedCampaign(sm.turret.researchName))
				{
					sm.activate.SetActive(false);
				}
				else
				{
					sm.activate.SetActive(true);
				}
			}
		}
		
		foreach(PlayerPet pet in pets)
		{
			if(pet == null) continue;
			// Pets stay hidden when there is no local player or the pet's research is missing.
			if(!Player.me || !ResearchResourceManager.instance.IsResearched(pet.researchName))
			{
				pet.gameObject.SetActive(false);
			}
			else
			{
				pet.gameObject.SetActive(true);
				DeployableDefenceRobot ddr = pet.GetComponent<DeployableDefenceRobot>();
				if(ddr)
				{
					// Copies the local player's decal and colour onto the robot model.
					ddr.SetModelDecal(Player.me.skinDecal);
					ddr.SetModelColour(Player.me.skinColour);
				}
			}
		}
	}
}
