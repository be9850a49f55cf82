/*
 * Keeps one persistent object that drives scene changes. LoadLevel records the target scene and
 * resets loading state; Update then waits out a short delay, starts an asynchronous load and
 * reports its progress. Once the load has stayed done for over a second, Update calls StartStage,
 * unless the ready wait holds it back. LevelLoaded runs when a scene has come up: it starts the
 * stage, shows a continue button for editor tests, or leaves a level intro waiting. The flags
 * loadingLevel, levelReady, showLoader and showContinue are shared by all these paths, and
 * StartStage, CancelLoading and the menu returns reset them together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour {
	/// <summary>
	/// Set by the first copy to wake; later copies destroy themselves in Awake.
	/// </summary>
	public static LevelManager instance;
	public Object introLevel, bestiaryLevel;
	public Object levelSelectLevel;
	public Texture2D loadBG, loadTexture;
	
	/// <summary>
	/// Makes sure the continue handler is attached to the continue button only once, however many
	/// times the test button is shown.
	/// </summary>
	private bool continueCallbackSet;
	
	public int score;
	public int goldLeft;
	
	public Rect loadBarPosition = new Rect(0,48,512,0);
	public Rect loadButtonPosition = new Rect(0,48,128,64);
	
	
	public string introLevelName = "_intro";
	public string bestiaryLevelName = "__bestiary";
	public string levelSelectName = "_LEVEL SELECTOR";
	
	public string chosenConsumable = string.Empty;
	
	private string loadingName = string.Empty;
	
	/// <summary>
	/// Real time at which the async load was first seen done. Zero means not yet done, which Update
	/// uses to wait one second past completion.
	/// </summary>
	private float doneTime;
	
	internal int lastCollected;
	internal string lastLevel;
	internal bool lastLevelFirstTimeCompleted;
	internal bool lastLevelWin;
	internal Texture2D lastLevelScreenshot;
	internal List<Research> blueprintsFound;
	
	/// <summary>
	/// Scene that was loaded when this manager was created; LevelLoaded compares against it to
	/// detect a level played directly in the editor.
	/// </summary>
	private string createdLevel;
	
	internal bool callForBackup;
	
	internal bool restartingLevel;
	internal bool loadingLevel;
	private float loadProgress;
	public bool showLoadProgress;
	/// <summary>
	/// Real time after which Update may start the async load. LoadLevel sets it to now plus a
	/// delay, and DelayLoading pushes it later.
	/// </summary>
	private float levelLoadingStarted = 0;
	/// <summary>
	/// When true, a finished load does not start the stage by itself in Update, unless this is the
	/// network master and no players are still loading.
	/// </summary>
	internal bool waitForReady = true;
	
	internal bool savingStatus;
	
	/// <summary>
	/// Async operation of the current load; null means Update has not started the load yet.
	/// </summary>
	private AsyncOperation levelReady = null;
	
	public Rect levelPictureRect;
	
	public Color bgColorOverlap;
	public bool loadingLevelIntro;
	public string loadingLevelTitle;
	public string loadingLevelDescription;
	public Texture2D loadingLevelPicture;
	
	public Texture2D starField;
	public string[] loadingLevelSpecies;
	
	public Texture2D levelInfoBG;
	
	public Rect levelInfoRect;
	public Rect levelNameRect, levelDescriptionRect;
	public Rect levelSpeciesRect;
	public AnimationCurve loadLevelReadyButtonCurve;
	
	public Texture2D newSpeciesIcon;
	
	public Rect loadingCancelRect;
	
	/// <summary>
	/// Track whether the loader and continue button are visible, so they are hidden only once.
	/// </summary>
	bool showLoader;
	bool showContinue;
	
	void Awake() {
		if(Application.isPlaying) {
			// A second manager arriving with a new scene removes itself, so the first one survives
			// scene changes.
			if(instance!=null) {
				Destroy(gameObject);
			}
			else {
				createdLevel = Application.loadedLevelName;
				instance = this;
				// Detaches from any parent, since DontDestroyOnLoad only keeps root objects.
				transform.parent = null;
				DontDestroyOnLoad(gameObject);
			}
		}
	}
	
	void Start () {
		levelReady = null;		
	}
	
	/// <summary>
	/// Queues a scene load that Update performs. showProgress brings up the fade and loader and
	/// makes the stage wait for a ready signal; noWait turns that wait off.
	/// </summary>
	public void LoadLevel(string name, bool showProgress, bool noWait=false) {
		
		if(GameGUIManager.instance.paused) {
			GameGUIManager.instance.UnPause();
		}
		
		HideGameUI();
		
		CustomCursor.fixedCursor = false;
		
		// A repeat request for the scene already loading only updates the progress display.
		if(loadingName==name && loadingLevel) {
			showLoadProgress = showProgress;
			return;
		}
		
		// A finished earlier load that was never cleared is forgotten here, so it does not block
		// this request.
		if(loadingLevel) {
			if(levelReady!=null) {
				if(levelReady.isDone) {
					levelReady = null;
					loadingLevel = false;
				}
			}
		}
		
		// Otherwise, a second load while one is pending is refused and logged.
		if(loadingLevel || (levelReady!=null && !levelReady.isDone)) {
			Debug.LogError("Tried to load level "+name+" whilst waiting for another level to load.");
			return;
		}
		
		loadProgress = 0;
		levelReady = null;
		loadingLevel = true;
		
		// As network master, the room's progress property is cleared and the delay is stretched to
		// at least two send intervals. At a send rate of 20 it stays 0.5 s; at a rate of 2 it
		// becomes 1 s.
		float delay = 0.5f;
		if(NetworkManager.isMaster && NetworkManager.connected) {
			PhotonNetwork.room.customProperties["progress"] = string.Empty;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
			delay = Mathf.Max(delay, 2f/(float)PhotonNetwork.sendRate);
		}
		
		showLoadProgress = showProgress;
		waitForReady = showProgress;
		if(noWait) waitForReady = false;

		loadingName = name;
		levelLoadingStarted = Time.realtimeSinceStartup + delay;

		if(Muzak.instance) {
			Muzak.instance.FadeOutSound();
		}
		
		PerformanceManager.ClearCaches();		
		
		if(showProgress) {
			NNFadeToColor.instance.SetupFade(Color.clear, Color.black, 1);
			NNFadeToColor.instance.FadeIn();		
			
			NNLoader.instance.DisplayProgress(0);
			NNLoader.instance.Show();
			showLoader = true;
			
			// While waiting, the back action is replaced, so pressing back cancels the load.
			if(waitForReady) {
				
				NNBack.instance.ClearCallbacks();
				NNBack.instance.backAction += delegate() {
					OnClick("cancel loading");
				};
			}
		}
		
		showContinue = false;
	}
	
	/// <summary>
	/// Pushes the start of the pending async load later by f seconds; it only has an effect before
	/// Update has started the load.
	/// </summary>
	public void DelayLoading(float f) {
		levelLoadingStarted += f;
	}
	
	/// <summary>
	/// Waits a frame and then a tenth of a second before calling FadeOut on the fade overlay, if it
	/// still exists.
	/// </summary>
	IEnumerator CheckFadeOut() {
		yield return null;
		yield return new WaitForSeconds(0.1f);
		if(NNFadeToColor.instance) {
			NNFadeToColor.instance.FadeOut();
		}
	}
	
	/// <summary>
	/// Non-game scenes only get the fade. Game scenes either start, or, when a level intro is
	/// playing, hide the GUI and tell the level it is ready.
	/// </summary>
	public void LevelLoaded(string l) {
		if(Level.instance.isNonGameLevel) {
			StartCoroutine(CheckFadeOut());
			return;
		}
		
		if(!loadingLevelIntro) {
			if(LevelSpecifics.instance) {
				// When the scene the editor started in is reloaded, testLevelIntro decides between
				// showing the continue button and starting the stage through Invoke rather than at
				// once.
				if(Application.isEditor && Application.loadedLevelName==createdLevel) {
					restartingLevel = !LevelSpecifics.instance.testLevelIntro;
	
					LevelSpecifics.instance.SendMessage("OnLevelReady");
					
					if(!restartingLevel) {
						
						if(!showContinue) {
							showContinue = true;
							
							StartCoroutine(ShowTestContinueButton());
						}
					}
					else {
						Invoke("StartStage",0);
					}
				}
				else {
					StartStage();
				}
			}
			else {
				StartStage();
			}
			loadingLevel = false;
			
			restartingLevel = false;
			showLoadProgress = false;
		}
		else {
			GameGUIManager.instance.hideGUI = true;
			
			if(LevelSpecifics.instance) {
				LevelSpecifics.instance.SendMessage("OnLevelReady");
			}
		}
		StartCoroutine(CheckFadeOut());		
	}
	
	/// <summary>
	/// Each frame during a load, lowers the global mute modifier at ten units per second, so a
	/// modifier at 1 reaches 0 after 0.1 s. It also pins the network level start time to now;
	/// neither happens while savingStatus is set.
	/// </summary>
	void Update() {
		if(!Application.isPlaying) return;
		
		if(loadingLevel && !savingStatus) {
			NetworkManager.levelStartTime = NetworkManager.time;
		
			float val = GameGUIManager.globalMuteModifier;
			val -= Time.deltaTime*10f;
			if(val<0) {
				val = 0;
			}
			GameGUIManager.SetGlobalMuteModifier(val);
			
			AudioListener.volume = val;
			
			// The async load starts only once the scene can be streamed and the start delay has
			// passed; network state is cleared just before it.
			if(levelReady==null) {
				if(Application.CanStreamedLevelBeLoaded(loadingName)) {
					if(Time.realtimeSinceStartup>levelLoadingStarted) {
						if(NetworkManager.connected) {
							NetworkManager.instance.ClearNetworkForLoading();
						}
						
						levelReady = Application.LoadLevelAsync(loadingName);
					}
	
				}
				else {
					loadProgress = 0;
				}
				doneTime = 0;
	
			}
			else {
				loadProgress = levelReady.progress;
				
				if(showLoadProgress) {
					NNLoader.instance.DisplayProgress(loadProgress);
				}
				
				// The stage starts only after the load has stayed done for more than a second
				// since doneTime; any frame where it is not done resets that timer.
				if(levelReady.isDone) {
					if(doneTime==0) {
						doneTime = Time.realtimeSinceStartup;
					}
					
					if(Time.realtimeSinceStartup-doneTime>1) {
						
						if(showLoadProgress && showLoader) {
							showLoader = false;
							NNLoader.instance.SendMessage("DisplayProgress",1);
							NNLoader.instance.Hide();
						}
						
						if(!waitForReady) {
							StartStage();
						}
						else {
							if(NetworkManager.isMaster && !NetworkManager.waitingForPlayerLoad) {
								StartStage();
							}
						}
					}
				}
				else doneTime = 0;
			}
		}
	}
	
	/// <summary>
	/// Null names count as not completed. Spaces are stripped, so "Level 1" checks the key
	/// "level-completed-Level1".
	/// </summary>
	public static bool IsLevelCompleted(string name) {
		if(name==null) return false;

		return XPlayerPrefs.HasKey("level-completed-"+name.Replace(" ",string.Empty));
	}
	
	/// <summary>
	/// Same key scheme as IsLevelCompleted, returning 0 when no score was stored.
	/// </summary>
	public static int GetLevelScore(string name) {
		string namee = "level-score-"+name.Replace(" ",string.Empty);
		return XPlayerPrefs.GetInt(namee,0);
	}
	
	/// <summary>
	/// Drops the pending load state, restores time scale, blur and GUI, lets the level react
	/// through OnCancelLoading, then heads to level select.
	/// </summary>
	public void CancelLoading() {
		levelReady = null;
		loadingLevel = false;
		loadingLevelIntro = false;
		restartingLevel = false;
		showLoadProgress = false;
		
		GameGUIManager.instance.hideGUI = false;
			
		NetworkManager.timeScale = 1f;
		SetCameraFX.SetBlur(true);
		
		if(LevelSpecifics.instance) {
			LevelSpecifics.instance.SendMessage("OnCancelLoading",SendMessageOptions.DontRequireReceiver);
		}
		
		HideGameUI();
		LoadLevelSelect();
	}
	
	/// <summary>
	/// Closes the dialogue, defeat and back UI, plus the loader and continue button only if this
	/// manager showed them.
	/// </summary>
	void HideGameUI() {
		NNManager.instance.SetMode(NNMODE.NONE);
		NNDefeat.instance.Hide();
		NNDialogue.instance.Hide();
		NNBack.instance.SendMessage("Hide",SendMessageOptions.DontRequireReceiver);
		
		if(showLoader) {
			showLoader = false;
			NNLoader.instance.Hide();
		}
		
		if(showContinue) {
			NNButtonContinue.instance.Hide();
			showContinue = false;
		}
	}
	
	/// <summary>
	/// Marks the reload as a restart, so StartStage broadcasts OnRestartLevel instead of
	/// OnStartLevel, and asks connected peers to restart the same scene.
	/// </summary>
	public void RestartLevel() {
		if(XInput.inputType==XInput.InputType.GAMEPAD) {
			CustomCursor.lockCursor = false;
			Player.me.lockedView = false;
		}
		
		restartingLevel = true;
		if(NetworkManager.connected) NetworkManager.instance.RestartRemoteLevel(Application.loadedLevelName);

		DialogueManager.instance.ForceClearQueue();
		NNDialogue.instance.Hide();
		
		LoadLevel(Application.loadedLevelName,true);
	}
	
	/// <summary>
	/// A connected non-master client goes to the intro: from the intro scene it leaves the room and
	/// re-enables the campaign map, elsewhere it disconnects. The master or an offline player
	/// instead resets score, gold and loading state and returns to level select.
	/// </summary>
	public void RestartGame() {
		if(XInput.inputType==XInput.InputType.GAMEPAD) {
			CustomCursor.lockCursor = false;
			Player.me.lockedView = false;
		}
		
		DialogueManager.instance.ForceClearQueue();
		NNDialogue.instance.Hide();
		
		if(NetworkManager.connected && !NetworkManager.isMaster) {
			if(Application.loadedLevelName==introLevelName) {
				NetworkManager.instance.LeaveRoom();

				instance.lastLevel = Application.loadedLevelName;
				GameGUIManager.instance.hideGUI = true;
				
				CampaignMap.instance.enabled = true;

				XInput.ClearGamepad();
				LoadIntro();
			}
			else {
				NetworkManager.instance.Disconnect();
				LoadIntro();
			}
		}
		else {
			if(Player.me) {
				Player.me.Immobilise();
			}
					
			if(NetworkManager.connected) NetworkManager.instance.NetworkBackToMenu();
			
			restartingLevel = false;
			score = 0;
			goldLeft = 0;
			instance.lastLevel = Application.loadedLevelName;
			GameGUIManager.instance.hideGUI = true;
			
			if(showContinue) {
				NNButtonContinue.instance.Hide();
				showContinue = false;
			}
			
			levelReady = null;
			loadingLevel = false;
			loadingLevelIntro = false;
			restartingLevel = false;
			showLoadProgress = false;
			
			SetCameraFX.SetBlur(true);
			
			LevelSpecifics.instance.SendMessage("StopIntro");
			
			instance.LoadLevelSelect();
		}
	}
	
	public void ClientBackToMenu() {
		HideGameUI();
		
		if(XInput.inputType==XInput.InputType.GAMEPAD) {
			CustomCursor.lockCursor = false;
			Player.me.lockedView = false;
		}
		
		if(GameGUIManager.instance.paused) {
			GameGUIManager.instance.UnPause();
		}
		
		levelReady = null;
		loadingLevel = false;
		loadingLevelIntro = false;
		showLoadProgress = false;
		
		Level.instance.ClientBackToMenu();
		
		restartingLevel = false;
		score = 0;
		goldLeft = 0;
		instance.lastLevel = Application.loadedLevelName;
		GameGUIManager.instance.hideGUI = true;
		instance.LoadLevelSelect();
		
		if(Player.me) {
			Player.me.Immobilise();
		}
	}
	
	/// <summary>
	/// Uses the same key as IsLevelCompleted, for the campaign's first level.
	/// </summary>
	public bool CompletedTutorial() {
		var level = CampaignMap.instance.GetFirstLevel();
		return XPlayerPrefs.HasKey("level-completed-"+level.levelName.Replace(" ",string.Empty));
	}
	
	public void LoadTutorial() {
		CampaignMap.instance.LoadLevel(CampaignMap.instance.GetFirstLevel());
	}
	
	/// <summary>
	/// As connected master, remote players are told to load level select too.
	/// </summary>
	public void LoadLevelSelect() {
		if(NetworkManager.connected && NetworkManager.isMaster) {
			NetworkManager.instance.LoadRemoteLevelSelect(levelSelectName);
		}			
		LoadLevel(levelSelectName,true);
	}
	
	public void LoadIntro() {
		LoadLevel(introLevelName,true);
	}
	
	public void LoadBestiary() {
		LoadLevel(bestiaryLevelName,true);
	}
	
	/// <summary>
	/// Action strings come from the continue and back buttons; unknown actions are ignored.
	/// </summary>
	public void OnClick(string action) {
		switch(action) {
			case "ready":
				StartStage();
				break;
			case "cancel loading":
				CancelLoading();
				break;
		}
	}

	
	
	public void OnGUI () {
		
		GUI.depth = 0;
		
		// Draws only while a shown load is running, or outside play mode for an intro preview, and
		// never while the campaign map is enabled.
		if((showLoadProgress && loadingLevel) || (loadingLevelIntro && !Application.isPlaying)) {
			if(!CampaignMap.instance.enabled) {
				GUI.skin = ObjectManager.instance.skin;
	
				if(!Application.isPlaying) loadProgress = 0.5f;
				
							
				// Once an intro scene has loaded, connected clients see whom they are waiting for.
				// The label box has twice the button's width and height, shifted left by half the
				// button width so it stays centred horizontally.
				if( levelReady!=null && levelReady.isDone && loadingLevelIntro) {
					Rect b = XGUI.GScale(loadButtonPosition);
					b.x = Screen.width/2-b.width/2 + b.x;
					b = XGUI.FlipY(b);
					
					if(NetworkManager.connected) {
						if(!NetworkManager.isMaster || NetworkManager.waitingForPlayerLoad) {
							GUI.color = Color.black;
							Rect r = b;
							r.height*=2;
							r.x-=r.width/2;
							r.width*=2;
							if(NetworkManager.waitingForPlayerLoad) {
								GUI.Label(r,"WAITING\nFOR PLAYERS",GUI.skin.GetStyle("level select play button locked"));							
							}
							else {
								GUI.Label(r,"Waiting \nfor " + PhotonNetwork.masterClient.name,GUI.skin.GetStyle("level select play button locked"));
							}
						}
					}
				}
					
				
				// Hints appear only after the start delay has passed.
				if(loadingLevelIntro && Time.realtimeSinceStartup>levelLoadingStarted) {
					HintManager.instance.DrawHintGUI();
				}
			}
			
		}
	}
	
	/// <summary>
	/// A species is new until its encountered key holds 1 or more; a missing key counts as 0.
	/// </summary>
	public bool IsNewSpecies(string name) {
		return XPlayerPrefs.GetInt("encountered-"+name, 0)<1;
	}
	
	/// <summary>
	/// Only items with a friendly name not yet encountered are reported; this method writes no key
	/// itself.
	/// </summary>
	public void RecordSpeciesEncountered(GameObject ob) {
		Item item = ob.GetComponent<Item>();
		if(item && item.friendlyName != string.Empty && IsNewSpecies(item.friendlyName)) {
			WebSocial.instance.LogSpeciesEncountered(item.friendlyName);
			GameEventManager.instance.OnNewSpeciesEncountered(item);
		}
	}
	
	public bool introStarted;
	
	/// <summary>
	/// Common end of the load paths: resets loading flags and hides the loader, back and continue
	/// UI, then starts the level for game levels only.
	/// </summary>
	public void StartStage() {
		introStarted = false;
		if(Level.instance && Level.instance.Ended()) {
			//cancel level start camera transition end if level ends
			//or any delayed start next frame will start level again!
			return;
		}
		
		GameGUIManager.SetGlobalMuteModifier(1f);
		GameGUIManager.instance.SetEffectsVolumeModifier(1f);
		
		if(showLoader) {
			showLoader = false;
			NNLoader.instance.SendMessage("DisplayProgress",1);
			NNLoader.instance.Hide();
		}
		
		NetworkManager.timeScale = 1f;
		
		if(NetworkManager.connected && NetworkManager.isMaster) {
			NetworkManager.instance.StartStage();
		}
	
		levelReady = null;
		loadingLevel = false;
		loadingLevelIntro = false;
		showLoadProgress = false;
		
		if(NNBack.instance) {
			NNBack.instance.SendMessage("Hide",SendMessageOptions.DontRequireReceiver);
		}
		
		if(showContinue) {
			NNButtonContinue.instance.Hide();
			showContinue = false;
		}
		
		if(!Level.instance || Level.instance.isNonGameLevel) {
			return;
		}
		
		if(ChatManager.instance) {
			ChatManager.instance.SetInGame(true);
		}
		
		// Intro mode and the start broadcasts are skipped when joining a networked level already
		// in progress.
		if(!NetworkManager.connected || !Level.instance.InProgress()) {
			NNManager.instance.SetMode(NNMODE.INGAME_INTRO);
		}
		
		showLoadProgress = false;
		GameGUIManager.instance.hideGUI = false;
		
		if(Level.instance) {
			Level.instance.StartLevel();
		}
		
		if(!NetworkManager.connected || !Level.instance.InProgress() ) {
			if(LevelSpecifics.instance) {
				if(restartingLevel) {
					LevelSpecifics.instance.BroadcastMessage("OnRestartLevel");
				}
				else {
					LevelSpecifics.instance.BroadcastMessage("OnStartLevel");
					introStarted = true;
				}
			}
		}
		
		Analytics.instance.Event("Start Level");
		
		// Cleared last, so the broadcast above can still see whether this was a restart.
		restartingLevel = false;
	}

	/// <summary>
	/// Waits a frame, then replaces the loader with the continue button, whose press calls
	/// OnClick("ready") and so StartStage.
	/// </summary>
	IEnumerator ShowTestContinueButton() {
		yield return null;
		
		if(!continueCallbackSet) {
			continueCallbackSet = true;
			NNButtonContinue.instance.continueAction += delegate() {
				OnClick("ready");
			};
		}
		
		showLoader = false;
		NNLoader.instance.SendMessage("DisplayProgress",1);
		NNLoader.instance.Hide();
		
		ResearchResourceManager.instance.ConfigureResearchTrees();
		
		NNButtonContinue.instance.Show();
	}
	
	/// <summary>
	/// Logs a quit event and calls Send on the analytics before exit.
	/// </summary>
	public void OnApplicationQuit() {
		Analytics.instance.Event("quit");
		Analytics.instance.Send();
	}
}
