/*
 * Tracks one play session in a scene: score, gold, enemy counts, kill and turret tallies, and
 * whether the session was won or lost. The master client owns gold and score changes and pushes
 * them to the other clients through Photon RPCs. Clients apply what they receive through the
 * NetworkSet and RPC entry points. Update animates the gold readout, detects when all players are
 * down, times combos, prunes the spawn lists once a second and throttles score syncs. Wins end in
 * TriggerWin and losses in CompleteGameOver; both save progress, fill the after-game panel through
 * CalculateScores and wire its buttons back to OnClick.
 */
using UnityEngine;
using LevelType = LevelSpecifics.LevelType;
using System.Collections;
using System.Collections.Generic;
using System;
using Random = UnityEngine.Random;

public class Level : MonoBehaviour
{
	public const int MAX_ENEMY_COUNT = 100;
	/// <summary>
	/// Setting a different value stamps scoreChangeTime. Update on the master reads that stamp to
	/// decide when to send the score. Setting an equal value still writes the field but leaves the
	/// stamp alone.
	/// </summary>
	public int score
	{
		get { return _score; }
		set
		{
			if (value != score)
			{
				scoreChangeTime = NetworkManager.time;
			}
			_score = value;
		}
	}

	private int _score;
	private bool haveShuttle;

	public int bonus = 0;

	public Texture whiteoutPNG;

	private static Level _instance;	

	public bool showScoreboardInEditor = false;

	internal Camera mainCamera;

	internal bool victoryAchieved;
	private bool introShown;

	private bool dead;
	private bool win;
	private float timer;
	/// <summary>
	/// Writing this field directly skips the gold setter's master check, readout ticker, event and
	/// network sync.
	/// </summary>
	public int _gold
		;
	private float scoreboardFinishedTime;
	private float scoreScrollPosition;

	private int menuOptionIndex;
	private float networkScoreCheck;
	private float enemyCountCheck;

	[SerializeField]
	private bool started = false;
	/// <summary>
	/// While goldTicker counts down from goldTickerMax seconds, Update moves the displayed gold
	/// from tickerStart toward tickerEnd.
	/// </summary>
	internal float goldChangeTime = 0f;
	private float goldTicker = 0f;
	private float goldTickerMax = 0.5f;
	private int tickerStart, tickerEnd;

	/// <summary>
	/// LogSpawn and LogDisabled adjust these counts as things happen, and Update overwrites the
	/// first two every second from the pruned spawn lists. waveEnemyKillCount only grows.
	/// </summary>
	private int enemyCount;
	private int waveEnemyCount;
	private int waveEnemyKillCount;

	public Cubemap cubeMap;

	private int oldScore;
	private PhotonView photonView;

	internal bool isNonGameLevel = false;
	internal bool isLevelSelectorLevel = false;

	private bool afterGame = false;
	private float missionCompleteAnimDuration;

	///////////////////////////////////
	//Analytics
	private List<Research> blueprintsFound = new List<Research>();
	private int totalTurretsBuilt = 0;

	/// <summary>
	/// Read-only from outside. Only FreezeFields and RPCFinishFreeze set the backing field to true,
	/// and nothing after Awake clears it.
	/// </summary>
	internal bool fieldsFrozen
	{
		get { return _fieldsFrozen; }
	}
	private bool _fieldsFrozen = false;
	public GameObject unauthorisedFarmingSound;

	public enum LossReason { PLAYER_DEAD, SHUTTLE_DEAD, GOLEM_DEAD, };

//	** CHEATS **

	public bool showCheats;

//	** SCORE/COIN DISPLAY **
	public Vector2 scorePosition;
	public Material guiMaterial;
	public Vector2 blueprintUnlockOffset;

	///////////////////////////////////////////////	SCORE TRACKING ///////////////////////////////////////////////

	internal float threatCount;
	/// <summary>
	/// Starting at -10 makes it differ from networkScoreCheck's default of zero. The master
	/// therefore sends the score once as soon as NetworkManager.time passes -9.8, even before any
	/// change.
	/// </summary>
	internal float scoreChangeTime = -10;

	private IDictionary<string, int> turretsMade, turretsDestroyed, killTracker;
	private int totalKilled;
	/// <summary>
	/// comboTimer is an absolute NetworkManager.time deadline. A scoring kill before it extends the
	/// combo, and Update resets comboCount once it passes.
	/// </summary>
	internal int comboCount;
	public float comboTime = 2f;
	internal float comboTimer;
	/// <summary>
	/// The last* fields let a popup within 0.5 s and a squared distance of 8 from the previous one
	/// merge into it instead of spawning a new one.
	/// </summary>
	private DamageFloatText lastGoldText;
	private float lastGoldTime;
	private int lastGoldVal;
	private Vector3 lastGoldPos;
	/// <summary>
	/// Sum of positive gold gains only. Spending does not reduce it, and the after-game panel shows
	/// it divided by 20.
	/// </summary>
	private int totalGold;

	private DamageFloatText lastScoreText;
	private float lastScoreTime;
	private int lastScoreVal;
	private Vector3 lastScorePos;
	private bool quitting;

	private DamageFloatText lastResourceText;
	private float lastResourceTime;
	private int lastResourceVal;
	private Vector3 lastResourcePos;

	///////////////////////////////////////////////	LOCALISATION ///////////////////////////////////////////////

	private static Dictionary<string, int> lu;

	/// <summary>
	/// Every logged spawn goes into spawns; wave spawns also go into waveSpawns. Update rebuilds
	/// both lists once a second.
	/// </summary>
	private List<MonoBehaviour> spawns = new List<MonoBehaviour>();
	private List<MonoBehaviour> waveSpawns = new List<MonoBehaviour>();
	internal float lastCollectStartTime = -10f;
	private float waitBeforeScores = 3f;

	public Level()
	{
		
	}

	/// <summary>
	/// Looks the component up lazily when the cached field is null or points at a destroyed object;
	/// Awake also sets it directly.
	/// </summary>
	public static Level instance
	{
		get
		{
			if (!_instance)
			{
				_instance = FindObjectOfType(typeof(Level)) as Level;
			}
			return _instance;
		}
	}

	public bool InProgress()
	{
		return started && !Ended();
	}

	/// <summary>
	/// When the value changes and the ticker has almost run out (0.1 s or less), a fresh count-up
	/// starts from the current gold. Otherwise only the target moves and the count keeps its
	/// original start. Example: gold 200 set to 300 gives start 200, end 300, ticker 0.5; set to
	/// 400 after 0.2 s, the end becomes 400 while the start stays 200.
	/// </summary>
	public int gold
	{
		get { return _gold; }
		set
		{
			// Client writes are rejected here; clients receive gold through NetworkSetGold
			// instead.
			if (!NetworkManager.isMaster)
			{
				Debug.LogError("setting gold not on master");
				return;
			}

			bool change = false;
			if (value != _gold)
			{
				change = true;
				goldChangeTime = NetworkManager.time;

				if (goldTicker <= 0.1f)
				{
					goldTicker = goldTickerMax;
					tickerStart = _gold;
					tickerEnd = value;
				}

				else
				{
					tickerEnd = value;
				}
			}
			_gold = value;
			// The event and the network send happen only on an actual change, so repeated equal
			// writes cost nothing.
			if (change)
			{
				GameEventManager.instance.OnGoldChange();

				if (NetworkManager.connected)
				{
					NetworkManager.instance.GoldChange(_gold);
				}
			}
		}
	}

	internal string strGold = "0";

	/// <summary>
	/// Client path for the master's gold. It updates the text at once without the ticker, e.g. 260
	/// becomes "13" through integer division.
	/// </summary>
	public void NetworkSetGold(int g)
	{
		_gold = g;
		goldChangeTime = NetworkManager.time;
		strGold = "" + g / 20;
		GameEventManager.instance.OnGoldChange();
	}

	/// <summary>
	/// Bypasses the score setter, so the change stamp is refreshed even when the value is
	/// unchanged.
	/// </summary>
	public void NetworkSetScore(int s)
	{
		_score = s;
		scoreChangeTime = NetworkManager.time;
	}

	/// <summary>
	/// Repeated calls are ignored after the first, though the log line runs each time. Only a
	/// connected master forwards the win to the other clients.
	/// </summary>
	public void WinConditionAchieved()
	{
		Debug.Log("WIN CONDITION!");

		if (victoryAchieved) return;

		victoryAchieved = true;

		if (NetworkManager.connected && NetworkManager.isMaster)
		{
			photonView.RPC("RPCWinConditionAchieved", PhotonTargets.Others);
		}

		StartCoroutine(ShowVictoryUI());
	}

	/// <summary>
	/// Hides the wave counter and health dashboard, then waits out the wave counter's clip so the
	/// hide finishes. Next it shows the victory panel, whose countdown calls CheckTriggerWin on
	/// this object by name, and raises the win event a second later.
	/// </summary>
	IEnumerator ShowVictoryUI()
	{
		yield return new WaitForSeconds(missionCompleteAnimDuration);
		NNWaveCounter.instance.Hide();
		NNHealthDashboard.instance.Hide();
		yield return new WaitForSeconds(NNWaveCounter.instance.animation.clip.length);

		GameGUIManager.instance.HideHealthBars();

		Debug.Log("WOO VICTORY");
		NNVictory.instance.countDownCallbackTarget = gameObject;
		NNVictory.instance.countDownCallbackFunction = "CheckTriggerWin";
		NNVictory.instance.Show();
		NNMissionListing.instance.Hide();
		yield return new WaitForSeconds(1f);
		GameEventManager.instance.OnLevelWinCondition();
	}

	/// <summary>
	/// Receiver side of WinConditionAchieved. It sets the flag and shows the UI without its guard
	/// and without re-sending.
	/// </summary>
	[RPC]
	public void RPCWinConditionAchieved()
	{
		victoryAchieved = true;
		StartCoroutine(ShowVictoryUI());
	}

	public int GetEnemyCount()
	{
		return enemyCount;
	}

	public float GetThreatCount()
	{
		return threatCount;
	}

	public int GetWaveEnemyCount()
	{
		return waveEnemyCount;
	}

	public int GetWaveEnemiesKilled()
	{
		return waveEnemyKillCount;
	}

	/// <summary>
	/// A full scene scan counting enemy AIs, spawn bubbles and cocoons, with wave spawns counted
	/// separately. It leaves the spawn lists untouched, so Update's next once-a-second pass
	/// replaces these counts with the list sizes.
	/// </summary>
	public void RecalculateEnemyCount()
	{
		AI[] ais = FindObjectsOfType(typeof(AI)) as AI[];

		enemyCount = waveEnemyCount = 0;

		for (int n = 0; n < ais.Length; n++)
		{
			AI ai = ais[n];

			if (ai.isEnemy)
			{
				enemyCount++;

				if (ai.waveSpawn)
				{
					waveEnemyCount++;
				}
			}
		}

		SpawnBubble[] bubbles = FindObjectsOfType(typeof(SpawnBubble)) as SpawnBubble[];

		for (int n = 0; n < bubbles.Length; n++)
		{
			SpawnBubble sb = bubbles[n];

			if (sb.isEnemy)
			{
				enemyCount++;

				if (sb.waveSpawn)
				{
					waveEnemyCount++;
				}
			}
		}

		Cocoon[] cocoons = FindObjectsOfType(typeof(Cocoon)) as Cocoon[];

		for (int n = 0; n < cocoons.Length; n++)
		{
			Cocoon c = cocoons[n];

			if (c.isEnemy)
			{
				enemyCount++;

				if (c.waveSpawn)
				{
					waveEnemyCount++;
				}
			}
		}
	}

	public bool IsMissionCompleted()
	{
		return victoryAchieved;
	}

	void Update()
	{
		// Keeps editor-time calls from running game logic.
		if (!Application.isPlaying)
		{
			return;
		}

		// Lerp's t is the seconds left, clamped by Mathf.Lerp to [0,1]. Example: start 200, end
		// 300, ticker 0.5 gives 250 ("12"); at 0.25 it gives 275 ("13"); at 0 or below it shows
		// 300 ("15").
		if (goldTicker > 0)
		{
			goldTicker -= Time.deltaTime;
			int t = tickerEnd;
			if (goldTicker > 0)
			{
				t = Mathf.RoundToInt(Mathf.Lerp(tickerEnd, tickerStart, goldTicker));
			}
			strGold = "" + t / 20;
		}

		if (NetworkManager.isMaster && !win)
		{
			// dc starts true only when at least one live Player object exists. Any living player
			// clears it. So does a dead player standing inside a shuttle repair arm's range while
			// the shuttle is repairing.
			bool dc = Player.players.Exists(p => p);

			for (int n = 0; n < Player.players.Count; n++)
			{
				if (Player.players[n])
				{
					if (!Player.players[n].dead)
					{
						dc = false;
					}
					else if (haveShuttle && Shuttle.instance.repairLevel > 0)
					{
						// Player is dead, but Shuttle is repairing. Give a little time for player to be revived.
						for (int m = 0; m < Shuttle.instance.repairArms.Length; m++)
						{
							GameObject go = Shuttle.instance.repairArms[m];

							if (go)
							{
								RepairTurret rt = go.GetComponent<RepairTurret>();

								if (rt && rt.repairArm)
								{
									float dist = (rt.repairArm.transform.position - Player.players[n].transform.position).magnitude;

									if (rt.repairRange > dist)
									{
										dc = false;
									}
								}
							}
						}
					}
				}
			}

			// CompleteGameOver sets dead before its first yield, so this fires once.
			if (!dead && dc)
			{
				TriggerGameOver(LossReason.PLAYER_DEAD);
			}

			if (!dead)
			{
				// Only the master accumulates play time; clients take the master's value from
				// RPCGameOver.
				timer += Time.deltaTime;

				if (comboCount > 0)
				{
					if (NetworkManager.time > comboTimer)
					{
						comboCount = 0;
					}
				}

				if (!introShown && haveShuttle)
				{
					if (Shuttle.instance && !Shuttle.instance.moving)
					{
						introShown = true;
					}
				}
			}
		}

		else if (win)
		{
			// Ramps from 0 to 1 over half a second once scoreboardFinishedTime passes, and is
			// negative before then.
			scoreScrollPosition = (NetworkManager.time - scoreboardFinishedTime) * 2f;
			if (scoreScrollPosition > 1f) scoreScrollPosition = 1f;
		}

		// Gamepad menu options run from 0 to 2, limited to 0 after a win; option 1 is skipped
		// while connected. Example: after a connected loss, pressing down at 0 lands on 1, which
		// is skipped to 2; pressing up at 2 lands on 1, which is skipped to 0.
		if (XInput.inputType == XInput.InputType.GAMEPAD)
		{
			if (Ended())
			{
				if (XInput.menuDown)
				{
					menuOptionIndex++;
					if (menuOptionIndex > (win ? 0 : 2))
					{
						menuOptionIndex = win ? 0 : 2;
					}

					if (menuOptionIndex == 1 && NetworkManager.connected)
					{
						menuOptionIndex = 2;
					}
				}
				if (XInput.menuUp)
				{
					menuOptionIndex--;
					if (menuOptionIndex == 1 && NetworkManager.connected)
					{
						menuOptionIndex = 0;
					}

					if (menuOptionIndex < 0)
					{
						menuOptionIndex = 0;
					}
				}
				if (menuOptionIndex < 0)
				{
					menuOptionIndex = 0;
				}
			}
		}
		else
		{
			// -1 means no option is highlighted when using the mouse.
			menuOptionIndex = -1;
		}

		// Once a second, destroyed or inactive entries are dropped by rebuilding both lists. The
		// counts are then reset to the list sizes, which corrects any drift from missed
		// LogDisabled calls.
		enemyCountCheck+= Time.deltaTime;
		if (enemyCountCheck > 1f)
		{
			enemyCountCheck = 0f;

			List<MonoBehaviour> newList = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in spawns)
			{
				if (mb && mb.gameObject.activeInHierarchy)
				{
					newList.Add(mb);
				}
			}

			this.spawns = newList;

			newList = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in waveSpawns)
			{
				if (mb && mb.gameObject.activeInHierarchy)
				{
					newList.Add(mb);
				}
			}

			this.waveSpawns = newList;

			enemyCount = spawns.Count;
			waveEnemyCount = waveSpawns.Count;
		}

		if (NetworkManager.isMaster && NetworkManager.connected)
		{
			// The score is sent only after it has stayed unchanged for 0.2 s, and only once per
			// change stamp, so bursts of points make a single send.
			if (networkScoreCheck != scoreChangeTime && NetworkManager.time > scoreChangeTime + 0.2f)
			{
				NetworkManager.instance.ScoreChange(this.score);
				networkScoreCheck = scoreChangeTime;
			}
		}
	}

	public bool Started()
	{
		return started;
	}

	public bool Ended()
	{
		return win || dead;
	}

	public bool failed
	{
		get
		{
			return dead;
		}
	}

	public void ReloadLevel()
	{
		NNDefeat.instance.Hide();
		LevelManager.instance.RestartLevel();
	}

	/// <summary>
	/// Marks the session ended and disables this component, which stops Update and OnGUI; it does
	/// not restart the game.
	/// </summary>
	public void ClientBackToMenu()
	{
		if (DeafenController.instance)
		{
			DeafenController.instance.RemoveEffect();
		}

		if (!win && !dead)
		{
			dead = true;
		}

		enabled = false;
		DialogueManager.instance.ForceClearQueue();
	}

	/// <summary>
	/// Research and resources are saved before the restart, so progress made in this session
	/// survives.
	/// </summary>
	public void InGameBackToMenu()
	{
		MouseOrbitAndZoomCamera.instance.enabled = false;

		ResearchResourceManager.instance.SaveResearch();
		ResearchResourceManager.instance.SaveResources();
		DialogueManager.instance.ForceClearQueue();
		if (LevelSpecifics.instance)
		{
			LevelSpecifics.instance.SendMessage("OnCancelLoading");
		}
		
		if (DeafenController.instance)
		{
			DeafenController.instance.RemoveEffect();
		}
		
		if (!win && !dead)
		{
			dead = true;
		}
		
		enabled = false;
		LevelManager.instance.RestartGame();
	}

	/// <summary>
	/// Hides the end screens and waits half a second before restarting. When invites is true, the
	/// invite dialogue opens one frame after the restart.
	/// </summary>
	IEnumerator BackToMenu(bool invites = false)
	{
		NNDefeat.instance.Hide();
		NNAfterGame.instance.Hide();
		NNDialogue.instance.Hide();
		if (DeafenController.instance)
		{
			DeafenController.instance.RemoveEffect();
		}
		
		if (!win && !dead)
		{
			dead = true;
		}
		yield return new WaitForSeconds(0.5f);
		enabled = false;
		LevelManager.instance.RestartGame();
		
		yield return null;
		
		if (invites)
		{
			SteamManager.instance.CreateInviteDialogue();
		}
	}

	/// <summary>
	/// Config can disable this entirely. Otherwise the backup flag is set on LevelManager before
	/// the return to the menu, so it survives the restart.
	/// </summary>
	IEnumerator CallForBackup()
	{
		if (WebSocialConfig.instance && WebSocialConfig.instance.disableCallForBackup)
		{
			yield break;
		}

		LevelManager.instance.callForBackup = true;
		yield return StartCoroutine(BackToMenu());
	}

	/// <summary>
	/// Applies the master's score through the setter and then runs the same win sequence locally.
	/// TriggerWin sends RPCs only on the master, so this does not echo back.
	/// </summary>
	[RPC]
	void RPCWin(int s)
	{
		score = s;
		TriggerWin();
	}

	/// <summary>
	/// The victory panel's countdown calls this by name. Only the master proceeds, waiting for any
	/// dialogue to finish.
	/// </summary>
	void CheckTriggerWin()
	{
		if (NetworkManager.isMaster)
		{
			StartCoroutine(TriggerWinAfterDialogue());
		}
	}

	IEnumerator TriggerWinAfterDialogue()
	{
		while (DialogueManager.instance.playing)
		{
			yield return null;
		}

		TriggerWin();
	}

	public void TriggerWin()
	{
		if (GameGUIManager.instance.zoomButton != null)
		{
			GameGUIManager.instance.CloseZoomFinish();
		}

		GameGUIManager.instance.hideGUI = true;
		
		if (XInput.inputType == XInput.InputType.MOUSE)
		{
			CustomCursor.lockCursor = false;
			Player.me.lockedView = false;
		}

		MuteInGameSound();

		// Stops this component's pending coroutines, such as ShowVictoryUI and
		// TriggerWinAfterDialogue, so none of them runs again after the win.
		StopAllCoroutines();

		for (int n = 0; n < Player.players.Count; n++)
		{
			if (Player.players[n])
			{
				Player.players[n].invulnerable = true;

				if (NetworkManager.isMaster)
				{
					Player.players[n].fruit.SellFruitImmediately();
				}
			}
		}

		//Track it!
		Analytics.instance.Event("level win");

		if (NetworkManager.connected)
		{
			if (NetworkManager.isMaster)
			{
				// Sent before win is set and before the score is raised to at least 1, so clients
				// receive the score as it stands here.
				photonView.RPC("RPCWin", PhotonTargets.Others, score);
			}
		}

		Shuttle.instance.stats.invulnerable = true;

		for (int n = 0; n < Player.players.Count; n++)
		{
			if (Player.players[n])
			{
				Player.players[n].invulnerable = true;
			}
		}

		win = true;

		// A win always records a positive score; a score of 0 becomes 1 through the setter, which
		// also stamps the change time.
		if (score < 1)
		{
			score = 1;
		}

		// Read before LogLevelWin stores this run, so zero here marks a first completion.
		oldScore = WebSocial.instance.GetLevelScore(Application.loadedLevelName);

		MessageManager.instance.ClearMessage();
		// Scoreboard scrolling in Update begins waitBeforeScores plus 0.5 s from now, i.e. 3.5 s
		// by default.
		scoreboardFinishedTime = NetworkManager.time + waitBeforeScores + 0.5f;

		WebSocial.instance.LogLevelWin(Application.loadedLevelName, timer, score);

		CalculateScores();
		ResearchResourceManager.instance.SaveResearch();
		ResearchResourceManager.instance.SaveResources();

		if (LevelManager.instance)
		{
			LevelManager.instance.lastCollected = ResearchResourceManager.instance.collected;
			LevelManager.instance.lastLevel = Application.loadedLevelName;
			LevelManager.instance.lastLevelWin = true;
			if (oldScore == 0)
				LevelManager.instance.lastLevelFirstTimeCompleted = true;
		}
		GameGUIManager.instance.hideGUI = true;
		LevelSpecifics.instance.SendMessage("OnEndLevel");

		MissionManager.instance.OnLevelWin();
		GameEventManager.instance.OnLevelWin();

		if (NetworkManager.connected)
		{
			NetworkManager.instance.OnLevelComplete();
		}

		afterGame = true;

		NNAfterGame.instance.showScoreDelay = LevelSpecifics.instance.showScoreDelay;
		NNAfterGame.instance.SetIsClient(!NetworkManager.isMaster);

		// Clearing first keeps handlers from earlier shows from stacking, so one press can't fire
		// twice.
		NNAfterGame.instance.ClearCallbacks();
		NNAfterGame.instance.continueAction += delegate() { OnClick("continue"); };
		NNAfterGame.instance.retryAction += delegate() { OnClick("retry"); };
		NNAfterGame.instance.win = true;

		NNManager.instance.SetMode(NNMODE.INGAME_AFTERGAME);

		if (!NetworkManager.isMaster)
		{
			NNBack.instance.HideNow();
		}

		XPlayerPrefs.Save();
	}
	
	/// <summary>
	/// Dispatches the after-game button strings; an unknown string only logs an error. "continue"
	/// loads the outro scene when one is named, otherwise it returns to the menu.
	/// </summary>
	public void OnClick(string action)
	{
		if (action == "continue")
		{
			if (LevelSpecifics.instance.outroSceneName != string.Empty)
			{
				LevelManager.instance.LoadLevel(LevelSpecifics.instance.outroSceneName, true);
			}
			
			else
			{
				StartCoroutine(BackToMenu());
			}
			
			return;
		}	
		
		if (action == "quit")
		{
			StartCoroutine(BackToMenu());
			return;
		}

		if (action == "retry")
		{	
			// Only the master restarts. Deactivating this object also stops its Update and
			// coroutines.
			if (NetworkManager.isMaster)
			{
				NNSnapshot.instance.Hide();
				ReloadLevel();
				gameObject.SetActive(false);
			}
			
			return;
		}

		if (action == "call for backup")
		{
			StartCoroutine(CallForBackup());
			return;
		}
		
		Debug.LogError("Unknown Level click callback: " + action);
	}

	/// <summary>
	/// Receiver-side visuals only: the deafen effect and a camera pull-back to the shuttle. The
	/// game-over flow reaches clients separately through RPCGameOver.
	/// </summary>
	[RPC]
	void RPCShuttleDead()
	{
		if (DeafenController.instance)
		{
			DeafenController.instance.StartEffect();
		}

		if (MouseOrbitAndZoomCamera.instance)
		{
			MouseOrbitAndZoomCamera.instance.target = Shuttle.instance.transform;
			MouseOrbitAndZoomCamera.instance.returnToOverheadView = true;
			MouseOrbitAndZoomCamera.instance.distance = MouseOrbitAndZoomCamera.instance.maxDistance;
		}
	}

	/// <summary>
	/// Guarded by dead, so a second shuttle death does nothing. It runs locally on any peer, and
	/// only the master forwards it.
	/// </summary>
	public void ShuttleDead()
	{
		if (!dead)
		{
			if (NetworkManager.connected)
			{
				if (NetworkManager.isMaster)
				{
					photonView.RPC("RPCShuttleDead", PhotonTargets.Others);
				}
			}

			TriggerGameOver(LossReason.SHUTTLE_DEAD);

			if (DeafenController.instance)
			{
				DeafenController.instance.StartEffect();
			}
			
			if (MouseOrbitAndZoomCamera.instance)
			{
				MouseOrbitAndZoomCamera.instance.target = Shuttle.instance.transform;
				MouseOrbitAndZoomCamera.instance.returnToOverheadView = true;
				MouseOrbitAndZoomCamera.instance.distance = MouseOrbitAndZoomCamera.instance.maxDistance;
			}
		}
	}

	/// <summary>
	/// Adopts the master's play time before ending, so the logged score time matches across
	/// clients.
	/// </summary>
	[RPC]
	void RPCGameOver(int reason, float t)
	{
		timer = t;
		TriggerGameOver((LossReason)reason);
	}

	/// <summary>
	/// Scales every non-GUI audio source by 0.1 and never restores it. Repeated calls compound,
	/// e.g. 1.0 becomes 0.1 and then 0.01.
	/// </summary>
	void MuteInGameSound()
	{
		AudioSource[] foundAudioSources = (AudioSource [])FindObjectsOfType(typeof(AudioSource));
		int guiLayer = LayerMask.NameToLayer("GUI");
		
		for (int i = 0; i < foundAudioSources.Length; i ++)
		{
			if (foundAudioSources[i].gameObject.layer != guiLayer)
				foundAudioSources[i].volume *= 0.1f;
		}
	}

	/// <summary>
	/// Has no guard of its own; callers check dead before calling.
	/// </summary>
	public void TriggerGameOver(LossReason reason)
	{
		if (GameGUIManager.instance.infoZoomActive)
		{
			GameGUIManager.instance.CloseZoomFinish();
		}

		GameGUIManager.instance.hideGUI = true;

		if (XInput.inputType == XInput.InputType.MOUSE)
		{
			CustomCursor.lockCursor = false;
			Player.me.lockedView = false;
		}

		StartCoroutine(CompleteGameOver(reason));
	}

	/// <summary>
	/// dead is set before the first yield, so Ended is true in the same frame. The defeat screen
	/// follows after 2 s. Its Setup flag is true for every reason except shuttle death.
	/// </summary>
	IEnumerator CompleteGameOver(LossReason reason)
	{
		dead = true;
		if (Player.me && Player.me.thirdPerson)
		{
			Player.me.thirdPerson.Immobilise();
		}

		yield return new WaitForSeconds(2f);

		MuteInGameSound();

		int wave = 0;
		if (WaveGenerator.instance)
		{
			wave = WaveGenerator.instance.GetWaveNumber();
		}
		NNWaveCounter.instance.Hide();
		NNHealthDashboard.instance.Hide();
		NNDefeat.instance.SendMessage("Setup", reason != LossReason.SHUTTLE_DEAD);
		NNDefeat.instance.SendMessage("Show");

		Analytics.instance.Event("level lose", wave.ToString());

		if (NetworkManager.connected)
		{
			if (NetworkManager.isMaster)
			{
				// Sent after the local 2 s delay, and each receiver waits its own 2 s again.
				photonView.RPC("RPCGameOver", PhotonTargets.Others, (int)reason, timer);
			}
		}

		LevelSpecifics.instance.OnGameOver();
		
		GameGUIManager.instance.hideGUI = true;
		MessageManager.instance.ClearMessage();
		
		// Unlike a win, the scoreboard starts scrolling immediately.
		scoreboardFinishedTime = NetworkManager.time;
		
		CalculateScores();
		ResearchResourceManager.instance.SaveResources();
		
		WebSocial.instance.LogLevelScore(Application.loadedLevelName, timer, score);

		if (LevelManager.instance)
		{
			LevelManager.instance.lastLevel = Application.loadedLevelName;
			LevelManager.instance.lastLevelWin = false;
			LevelManager.instance.lastLevelFirstTimeCompleted = false;
		}

		GameGUIManager.instance.hideGUI = true;

		ResearchResourceManager.instance.CheckResearch();
		GameEventManager.instance.OnLevelLose();

		if (NetworkManager.connected)
		{
			NetworkManager.instance.OnLevelComplete();
		}

		Debug.Log("AFTER GAME!");
		NNAfterGame.instance.ClearCallbacks();
		NNAfterGame.instance.retryAction += delegate() { OnClick("retry"); };
		NNAfterGame.instance.inviteAction += delegate() { OnClick("call for backup"); };

		NNAfterGame.instance.SetIsClient(!NetworkManager.isMaster);
		NNAfterGame.instance.win = false;
		NNManager.instance.SetMode(NNMODE.INGAME_AFTERGAME);
		afterGame = true;

		if (NetworkManager.isMaster)
		{
			NNBack.instance.Show();
			NNBack.instance.ClearCallbacks();
			NNBack.instance.backAction += delegate() { OnClick("quit"); };
		}
		else
		{
			NNBack.instance.HideNow();
		}

		XPlayerPrefs.Save();

	}

	/// <summary>
	/// haveShuttle is captured once here, so a shuttle created later is not seen. Scene names
	/// decide whether this is a non-game level. List and camera setup is skipped outside play mode.
	/// </summary>
	private void Awake()
	{
				_fieldsFrozen = false;

		photonView = GetComponent<PhotonView>();

		haveShuttle = Shuttle.instance;

		_instance = this;
		
		isNonGameLevel = Application.loadedLevelName == LevelManager.instance.bestiaryLevelName || Application.loadedLevelName == LevelManager.instance.introLevelName || Application.loadedLevelName == LevelManager.instance.levelSelectName;
		isLevelSelectorLevel = Application.loadedLevelName == LevelManager.instance.levelSelectName;
		
		killTracker = new Dictionary<string, int>();

		if (Application.isPlaying)
		{
			mainCamera = Camera.main;

			Social.Active = WebSocial.instance;

			waveSpawns = new List<MonoBehaviour>();
			spawns = new List<MonoBehaviour>();

			LevelManager.instance.LevelLoaded(Application.loadedLevelName);
		}
	}

	private void Start()
	{
		if (Application.isPlaying)
		{
			ResearchResourceManager.instance.CheckResearch();
			
			afterGame = false;
		}
		return;
	}

	/// <summary>
	/// Fills the after-game panel from this session's tallies. Example: totalGold 530 gives 26
	/// through integer division by 20. Star thresholds come from the campaign map entry for the
	/// loaded scene.
	/// </summary>
	private void CalculateScores()
	{
		NNAfterGame.instance.ClearScore();
		NNAfterGame.instance.SetDiamondsGathered(ResearchResourceManager.instance.collected);
		NNAfterGame.instance.SetStrawberriesHarvested(totalGold / 20);
		CampaignMap.LevelPin levelPin = CampaignMap.instance.FindLevel(Application.loadedLevelName);
		LevelType levelType = CampaignMap.instance.FindLevelType(Application.loadedLevelName);
		NNAfterGame.instance.SetLevelScore(score);
		NNAfterGame.instance.SetStarsScoreThresholds(CampaignMap.instance.GetLevelStarScoreThresholds(levelPin, levelType));

		for (int i = 0; i < blueprintsFound.Count; i++)
		{
			NNAfterGame.instance.SetBlueprintUnlocked(blueprintsFound[i]);
		}

		NNAfterGame.instance.SetTurretsBuilt(totalTurretsBuilt);
	}

	public void OnBlueprintFound(Research r)
	{
		blueprintsFound.Add(r);
	}

	/// <summary>
	/// These counts feed only the after-game panel's turrets-built figure; selling undoes a
	/// purchase.
	/// </summary>
	public void OnTurretPurchased(TurretAI t)
	{
		totalTurretsBuilt++;
	}

	public void OnTurretSold(TurretAI t)
	{
		totalTurretsBuilt--;
	}

	/// <summary>
	/// One-shot and only before the session ends. Other clients are told first. The sound, spawned
	/// 100 units above the shuttle, and the delayed event happen only when fields exist.
	/// </summary>
	public void FreezeFields()
	{
		if (!_fieldsFrozen && !Ended() && !victoryAchieved)
		{
			NetworkFreezeFields();
			_fieldsFrozen = true;
			if (Field.allFields.Count > 0)
			{
				StartCoroutine(ShowCrystalizeMessage());
				RecycleManager.instance.InstantiateGameObject(unauthorisedFarmingSound, Shuttle.instance.transform.position + Vector3.up * 100f, Quaternion.identity);
			}
		}
	}

	public void NetworkFreezeFields()
	{
		if (NetworkManager.connected)
		{
			photonView.RPC("RPCFinishFreeze", PhotonTargets.Others);
		}
	}

	/// <summary>
	/// Receiver side of FreezeFields. It applies the same effects once and does not re-send.
	/// </summary>
	[RPC]
	void RPCFinishFreeze()
	{
		if (!_fieldsFrozen)
		{
			_fieldsFrozen = true;
			if (Field.allFields.Count > 0)
			{
				StartCoroutine(ShowCrystalizeMessage());
				RecycleManager.instance.InstantiateGameObject(unauthorisedFarmingSound, Shuttle.instance.transform.position + Vector3.up * 100f, Quaternion.identity);
			}
		}
	}

	/// <summary>
	/// The state is rechecked after the 3 s wait, so a session that ends meanwhile never raises the
	/// event.
	/// </summary>
	IEnumerator ShowCrystalizeMessage()
	{
		yield return new WaitForSeconds(3f);
		if (!Ended() && !victoryAchieved)
			GameEventManager.instance.OnCrystalize();
	}

	// Good ol' GUI...
	void OnGUI()
	{
		// Draws only after the session ends and not while a level loads; the pause menu takes
		// priority over the scoreboard.
		GUI.depth = 1;

		if (ObjectManager.instance)
		{
			GUI.skin = ObjectManager.instance.skin;
		}

		if (Ended())
		{
			if (!LevelManager.instance.loadingLevel)
			{
				if (GameGUIManager.instance.paused)
				{
					GameGUIManager.instance.DrawMenu();
				}
				else
				{
					ShowScoreboard();
				}
			}
		}
		else if (GameGUIManager.instance && !GameGUIManager.instance.HideObjectGUI())
		{
		}
	}

	public void IntroStarted()
	{
		started = true;
	}

	public void StartLevel()
	{
	}

	/// <summary>
	/// Switches the UI to play mode and lets the master create pets. It then marks the session
	/// started and restarts the play timer from zero.
	/// </summary>
	public void LevelIntroFinished()
	{
		NNManager.instance.SetMode(NNMODE.INGAME_PLAYING);
		NetworkManager.instance.IntroFinished();
		GameGUIManager.instance.UpdateHealthGUI();
		MissionManager.instance.Show();

		if (NetworkManager.isMaster)
		{
			for (int n = 0; n < Player.players.Count; n++)
			{
				if (Player.players[n])
				{
					Player.players[n].CreatePets();
				}
			}
		}

		started = true;
		timer = 0;
	}

	public enum TEXTSIZE { SMALL, MEDIUM, LARGE };

	public void DisplayMessage(string statement, TEXTSIZE size)
	{
		NNMessage.instance.ShowMessage(statement);
	}

	private void ShowScoreboard()
	{
	}

	private void ScoreReported(bool b)
	{

	}

	/// <summary>
	/// Every logged object counts as an enemy. Only AI adds its monsterSize to the threat total.
	/// Any of the four types with waveSpawn set also counts toward the wave. Example: a wave AI of
	/// size 2 raises enemyCount, waveEnemyCount and threatCount by 1, 1 and 2.
	/// </summary>
	public void LogSpawn(MonoBehaviour spawned)
	{
		enemyCount++;

		bool wave = false;

		if (spawned is AI)
		{
			AI ai = spawned as AI;

			if (ai.waveSpawn)
			{
				wave = true;
			}

			threatCount += ai.monsterSize;
		}

		if (spawned is Spawner)
		{
			Spawner sp = spawned as Spawner;

			if (sp.waveSpawn)
			{
				wave = true;
			}
		}

		if (spawned is Cocoon)
		{
			Cocoon c = spawned as Cocoon;

			if (c.waveSpawn)
			{
				wave = true;
			}
		}

		if (spawned is SpawnBubble)
		{
			SpawnBubble sb = spawned as SpawnBubble;

			if (sb.waveSpawn)
			{
				wave = true;
			}
		}

		if (wave)
		{
			waveEnemyCount++;
		}

		spawns.Add(spawned);

		if (wave)
			waveSpawns.Add(spawned);
	}

	/// <summary>
	/// Mirrors LogSpawn, and a wave object leaving counts as a wave kill. Removing from both lists
	/// is harmless because List.Remove does nothing for an absent item.
	/// </summary>
	public void LogDisabled(MonoBehaviour spawned)
	{
		bool wave = false;

		if (spawned is AI)
		{
			AI ai = spawned as AI;

			if (ai.waveSpawn)
			{
				wave = true;
			}

			threatCount -= ai.monsterSize;
		}

		if (spawned is Spawner)
		{
			Spawner sp = spawned as Spawner;

			if (sp.waveSpawn)
			{
				wave = true;
			}
		}

		if (spawned is Cocoon)
		{
			Cocoon c = spawned as Cocoon;

			if (c.waveSpawn)
			{
				wave = true;
			}
		}

		if (spawned is SpawnBubble)
		{
			SpawnBubble sb = spawned as SpawnBubble;

			if (sb.waveSpawn)
			{
				wave = true;
			}
		}

		enemyCount--;

		if (wave)
		{
			waveEnemyCount--;
			waveEnemyKillCount++;

		}

		spawns.Remove(spawned);
		waveSpawns.Remove(spawned);
	}

	/// <summary>
	/// Counts turrets per researchName, creating the dictionary on first use.
	/// </summary>
	public void LogTurretCreated(TurretAI turret)
	{
		if (turretsMade == null)
		{
			turretsMade = new Dictionary<string, int>();
		}

		if (turretsMade.ContainsKey(turret.researchName))
		{
			turretsMade[turret.researchName]++;
		}
		else
		{
			turretsMade[turret.researchName] = 1;
		}
	}

	/// <summary>
	/// Names never recorded as created are ignored rather than added.
	/// </summary>
	public void LogTurretSold(TurretAI turret)
	{
		if (turretsMade == null)
		{
			return;
		}

		if (turretsMade.ContainsKey(turret.researchName))
		{
			turretsMade[turret.researchName]--;
		}
	}

	public void LogTurretDestroyed(TurretAI turret)
	{
		if (turretsDestroyed == null)
		{
			turretsDestroyed = new Dictionary<string, int>();
		}

		if (turretsDestroyed.ContainsKey(turret.researchName))
		{
			turretsDestroyed[turret.researchName]++;
		}
		else
		{
			turretsDestroyed[turret.researchName] = 1;
		}
	}

	/// <summary>
	/// Only kills with a positive killScore count. One before comboTimer extends the combo;
	/// otherwise it restarts at 1, and the deadline is then pushed comboTime ahead. Example with
	/// comboTime 2: kills at 0, 1.5 and 4 s give counts 1, 2 and 1.
	/// </summary>
	public void LogKill(Stats killed, GameObject residualGoopInstance)
	{
		if (killTracker == null)
		{
			killTracker = new Dictionary<string, int>();
		}

		if (killed.killScore > 0)
		{
			if (NetworkManager.time < comboTimer)
			{
				comboCount++;
			}
			else
			{
				comboCount = 1;
			}

			int val = killed.killScore;

			if (NetworkManager.isMaster)
			{
				CreateScorePickup(val, killed.transform.position + Vector3.up * 0.1f, residualGoopInstance);
			}

			totalKilled++;

			if (killed.friendlyName == string.Empty)
			{
			}
			else
			{
				if (killTracker.ContainsKey(killed.friendlyName))
				{
					killTracker[killed.friendlyName]++;
				}
				else
				{
					killTracker[killed.friendlyName] = 1;
				}
			}

			comboTimer = NetworkManager.time + comboTime;
		}
		else
		{
			Debug.Log("KILLED A " + killed + " with score: " + killed.killScore);
		}
	}

	/// <summary>
	/// Only the master changes gold and the positive total. Any connected caller broadcasts its own
	/// totalGold. The popup shows val / 20, e.g. 45 shows 2.
	/// </summary>
	public void AddGold(int val, Vector3 pos)
	{
		if (!Ended())
		{
			if (NetworkManager.isMaster)
			{
				gold += val;

				if (val > 0)
				{
					totalGold += val;
				}
			}

			if (NetworkManager.connected)
			{
				photonView.RPC("RPCAddGold", PhotonTargets.Others, val, pos, totalGold);
			}

			AddGoldFloat(val / 20, pos);
		}
	}

	/// <summary>
	/// Clients take the sender's total and show the popup only; their gold value arrives through
	/// NetworkSetGold.
	/// </summary>
	[RPC]
	public void RPCAddGold(int val, Vector3 pos, int total)
	{
		totalGold = total;
		AddGoldFloat(val / 20 , pos);
	}

	private void AddGoldFloat(int val, Vector3 pos)
	{
		if (Application.isPlaying && GameGUIManager.instance && GameGUIManager.instance.damageNumbers)
		{
			// Within 0.5 s and a squared distance under 8 (about 2.83 units), the previous popup
			// is moved and its sum raised. lastGoldTime is not refreshed on a merge, so the window
			// runs from the popup's creation.
			if (NetworkManager.time - lastGoldTime < 0.5f)
			{
				if ((pos - lastGoldPos).sqrMagnitude < 8f)
				{
					lastGoldVal += val;
					lastGoldText.transform.position = pos;
					lastGoldText.SetGold(lastGoldVal);
					return;
				}
			}

			GameObject go = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.damageFloatText.gameObject, pos, Quaternion.identity);
			lastGoldText = go.GetComponent<DamageFloatText>();
			lastGoldText.SetGold(val);

			lastGoldTime = NetworkManager.time;
			lastGoldPos = pos;
			lastGoldVal = val;
		}
	}

	/// <summary>
	/// Writes the backing field and stamps the change time itself. sendNetwork lets a caller that
	/// already received the points avoid sending them again.
	/// </summary>
	public void AddScore(int val, Vector3 pos, bool sendNetwork)
	{
		if (!Ended())
		{
			_score += val;
			scoreChangeTime = NetworkManager.time;

			if (NetworkManager.connected && sendNetwork)
			{
				photonView.RPC("RPCAddScore", PhotonTargets.Others, val, pos);
			}

			AddScoreFloat(val, pos);
		}
	}

	public void CreateScorePickup(int val, Vector3 pos, GameObject goop)
	{
		// Non-positive values spawn nothing. Any positive killScore yields a pickup carrying 1.
		if (val <= 0) return;

		val = 1;

		GameObject go = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.scorePickupPrefab.gameObject, pos, Quaternion.identity);
		ScorePickup sp = go.GetComponent<ScorePickup>();

		sp.SetScore(val, goop);

		// A random horizontal direction on the unit circle with an upward component of 2, pushed
		// with force 2, so the magnitude is 2 times the square root of 5, about 4.47.
		float r = Random.value * 360 * Mathf.Deg2Rad;
		float y = Mathf.Sin(r);
		float x = Mathf.Cos(r);

		Vector3 dir = new Vector3(y, 2, x);

		go.rigidbody.isKinematic = false;
		go.rigidbody.useGravity = true;
		go.rigidbody.AddForce(2 * dir);

		if (NetworkManager.connected)
		{
			PhotonView pv = sp.GetComponent<PhotonView>();

			// Without goop, the network message carries ID 0 and an empty name.
			int goopID = 0;
			string goopName = string.Empty;

			if (goop)
			{
				PhotonView goopPV = goop.GetComponent<PhotonView>();

				if (goopPV)
				{
					goopID = goopPV.viewID;
				}

				goopName = goop.name;
			}

			NetworkManager.instance.NetworkScorePickup(pos, dir, pv.viewID, val, goopName, goopID);
		}
	}

	void OnApplicationQuit()
	{
		// Stops AddScoreFloat from creating popups while the application shuts down.
		quitting = true;
	}

	private void AddScoreFloat(int val, Vector3 pos)
	{
		if (Application.isPlaying && GameGUIManager.instance && GameGUIManager.instance.damageNumbers && !quitting)
		{
			if (NetworkManager.time - lastScoreTime < 0.5f)
			{
				if ((pos - lastScorePos).sqrMagnitude < 8f)
				{
					lastScoreVal += val;
					lastScoreText.transform.position = pos;
					lastScoreText.SetScore(lastScoreVal);
					return;
				}
			}

			GameObject go = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.damageFloatText.gameObject, pos, Quaternion.identity);
			lastScoreText = go.GetComponent<DamageFloatText>();
			lastScoreText.SetScore(val);

			lastScoreTime = NetworkManager.time;
			lastScorePos = pos;
			lastScoreVal = val;
		}
	}

	[RPC]
	public void RPCAddScore(int val, Vector3 pos)
	{
		// Goes through the setter so the change stamp moves. Only the master's Update sends
		// scores, so this does not echo.
		score += val;
		AddScoreFloat(val, pos);
	}

	/// <summary>
	/// Adds resources locally with no network send.
	/// </summary>
	public void AddResource(int number, Vector3 pos)
	{
		ResearchResourceManager.instance.AddResource(number);
		AddResourceFloat(number, pos);
	}

	private void AddResourceFloat(int num, Vector3 pos)
	{
		if (Application.isPlaying && GameGUIManager.instance && GameGUIManager.instance.damageNumbers)
		{
			if (NetworkManager.time - lastResourceTime < 0.5f)
			{
				if ((pos - lastResourcePos).sqrMagnitude < 8f)
				{
					lastResourceVal += num;
					lastResourceText.transform.position = pos;
					lastResourceText.SetResource(lastResourceVal);
					return;
				}
			}

			GameObject go = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.damageFloatText.gameObject, pos, Quaternion.identity);
			lastResourceText = go.GetComponent<DamageFloatText>();
			lastResourceText.SetResource(num);

			lastResourceTime = NetworkManager.time;
			lastResourcePos = pos;
			lastResourceVal = num;
		}
	}

	/// <summary>
	/// Applies a finished floating text's value for each flag it carries. The gold part goes
	/// through the master-only setter.
	/// </summary>
	public void FloatFinished(FloatingText t)
	{
		if (t.scoreFloat)
		{
			score += t.val;
		}

		if (t.goldFloat)
		{
			instance.gold += t.val;
		}

		if (t.resourceFloat)
		{
			ResearchResourceManager.instance.AddResource(t.val);
		}
	}

	/// <summary>
	/// Hides the after-game UI while paused and restores it on unpause, re-hiding the back button
	/// on clients as TriggerWin does.
	/// </summary>
	public void OnPause()
	{
		if (afterGame)
		{
			NNManager.instance.SetMode(NNMODE.NONE);
		}
	}

	public void OnUnPause()
	{
		if (afterGame)
		{
			NNManager.instance.SetMode(NNMODE.INGAME_AFTERGAME);

			if (!NetworkManager.isMaster)
			{
				NNBack.instance.HideNow();
			}
		}
	}
}
