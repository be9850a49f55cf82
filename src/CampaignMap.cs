/*
 * Holds the campaign's level table (normal, co-op and secret LevelPin arrays filled in the
 * Inspector) and answers questions about it: lookup by display name or scene name, completion,
 * scores, stars and unlock state, read through LevelManager and XPlayerPrefs keys built from scene
 * names with spaces removed. Initialise recounts progress, fills cached challenge and nightmare
 * screenshots, awards achievements and pushes stats and the highest unlocked index to the UI. The
 * LoadLevel family fills LevelManager's loading fields, tells networked peers to follow when this
 * client is master, and then disables this component. Update refreshes the co-op lobby list once a
 * second, forwards player pings and throttles server saves, with StatusSaved closing each save
 * cycle.
 */
using UnityEngine;
using LevelType = LevelSpecifics.LevelType;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Scene singleton for the campaign map. Awake must run before LevelPin.number, coop or secret are
/// read, since those are filled there rather than serialized.
/// </summary>
public class CampaignMap : MonoBehaviour {

    private static CampaignMap _instance;
    /// <summary>
    /// Returns the cached instance, or searches the scene when none is cached. Awake caches only in
    /// play mode, so in edit mode every call that finds the cache empty does the scene search.
    /// Returns null when the scene holds no CampaignMap.
    /// </summary>
    public static CampaignMap instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(CampaignMap)) as CampaignMap;
            }
            return _instance;
        }
    }
    
    /// <summary>
    /// One entry on the map. A single pin can carry up to three variants (normal, challenge,
    /// nightmare), each identified by its scene-name string. The Object fields sit beside the
    /// string names, and only the strings are read by the code below.
    /// </summary>
    [System.Serializable]
    public class LevelPin
    {
        /// <summary>
        /// Display name: matched by FindLevelByName, used as the loading title and returned by
        /// FindLevelName. The scene name in levelName is what the prefs keys and loads use.
        /// </summary>
        public string name;
        public bool disabled;
        public bool hideInDemo;
        public bool lockInDemo;
        public bool demoOnly;
        /// <summary>
        /// Index of the pin within its own array, assigned in Awake. Secret pins are never
        /// numbered, so theirs stays 0.
        /// </summary>
        internal int number;

        public UnityEngine.Object    level;
        public string                levelName;
        
        public UnityEngine.Object    requirement;
        /// <summary>
        /// IsLevelUnlocked builds the key "level-completed-" + requirementName without removing
        /// spaces, so this must already be in the space-free form used by the completion keys.
        /// FindUnlockedLevel compares it against LevelManager.lastLevel with spaces removed.
        /// </summary>
        public string                requirementName;
        
        public UnityEngine.Object    challengeLevel;
        public string                challengeLevelName;

        public UnityEngine.Object    nightmareLevel;
        public string                nightmareLevelName;

        public UnityEngine.Object    secretLevel;
        public string                secretLevelName;

        public bool                  noLeaderboard;
        
        [Comment ("Research in crates in that level: generated from checking for crates in the scene by an editor script")]
        public string[]              researchToFind;

        [Comment("IDs of mininodules in the level: generated from checking for crates in the scene by an editor script")]
        public string[]              nodulesToHeal;

        /// <summary>
        /// Species ids for each variant. On load they are copied into
        /// LevelManager.loadingLevelSpecies. ClearLevelProgress deletes an "encountered-" key for
        /// each id.
        /// </summary>
        public string[]              speciesInLevel;
        public string[]              speciesInChallenge;
        public string[]              speciesInNightmare;
        
        /// <summary>
        /// Score thresholds for one to three stars, lowest first. GetLevelStars gives one plus the
        /// highest index whose threshold the score reaches. For example, score 12 against {5, 10,
        /// 20} gives 2 stars.
        /// </summary>
        public int[]                 starScoreThresholds              = new int[] {5, 10, 20};
        public int[]                 starScoreThresholdsChallenge     = new int[] {5, 10, 20};
        public int[]                 starScoreThresholdsNightmare     = new int[] {5, 10, 20};

        public float                 blissPercent                     = 33.333f;

        /// <summary>
        /// Set in Awake from the array the pin sits in. Nothing shown resets them.
        /// </summary>
        internal bool                coop;
        internal bool                secret;

        /// <summary>
        /// Cached by Initialise so the texture is loaded from LevelPersistence only once per pin,
        /// unless a fresher screenshot from the level just played replaces it.
        /// </summary>
        internal Texture2D           challengeScreenshot;
        internal Texture2D           nightmareScreenshot;

        internal bool                scoresLoaded;
        internal bool                scoreBoardLoaded;
        internal bool                challengeBoardLoaded;
        internal bool                nightmareBoardLoaded;
        internal UnityEngine.SocialPlatforms.ILeaderboard scoreBoard;
        internal UnityEngine.SocialPlatforms.ILeaderboard challengeBoard;
        internal UnityEngine.SocialPlatforms.ILeaderboard nightmareBoard;
    }

    /// <summary>
    /// While true, Update starts no automatic save.
    /// </summary>
    bool                        customising             = false;

    LevelPin                    lastLevel;
    LevelPin                    newLevel;

    /// <summary>
    /// Stored by ShowMultiplayerLobby and invoked once per CloseMultiplayerLobby call. A later
    /// ShowMultiplayerLobby call overwrites it.
    /// </summary>
    System.Action               multiplayerCloseCallback;
    
    /// <summary>
    /// Both are realtimeSinceStartup stamps, with 0 meaning "none". lastChanged marks when unsaved
    /// changes were first noticed, and lastSaveTime marks when the current save started. Update and
    /// StatusSaved together keep saves at least 5 s apart.
    /// </summary>
    float                       lastSaveTime            = 0f;
    float                       lastChanged             = 0f;

    public LevelPin[]           levels;
    public LevelPin[]           coopLevels;
    public LevelPin[]           secretLevels;

    bool                        accessAll               = false;

    /// <summary>
    /// Set to the current real time by each Load* method that receives a pin.
    /// </summary>
    float                       levelLoadStartTime;

    internal bool               connectionFailed        = false;
    internal DisconnectCause    connectionFailReason;

    List<AchievementManager.Achievement>    achievements;
    
    /// <summary>
    /// True while the lobby panel is open. It drives the once-a-second room refresh in Update, and
    /// a successful join or create clears it.
    /// </summary>
    internal bool               multiplayerLobby        = false;
    float                       lastRoomLoadTime;

    /// <summary>
    /// One-shot request: Update gives keyboard focus to the "CHAT INPUT" control and clears the
    /// flag on the same frame.
    /// </summary>
    internal bool               chatFocus               = false;
    internal bool               chatOpen                = false;

    Vector2                     cheatScrollPos;

    /// <summary>
    /// Routes Unity's Social API to WebSocial, so later Social.localUser checks in Update read
    /// WebSocial's user. Numbers normal and co-op pins by array index, and flags co-op and secret
    /// pins.
    /// </summary>
    void Awake()
    {
        if (Application.isPlaying)
        {
            // Only cached in play mode. In the editor the instance getter falls back to a scene
            // search.
            _instance = this;
        }
        
        SetCameraFX.SetBlur (false);
        
        Social.Active       = WebSocial.instance;
        useGUILayout        = true;

        for (int i = 0; i < levels.Length; ++i)
        {
            levels[i].number = i;
        }

        for (int i = 0; i < coopLevels.Length; ++i)
        {
            coopLevels[i].number    = i;
            coopLevels[i].coop      = true;
        }

        for (int i = 0; i < secretLevels.Length; ++i)
        {
            secretLevels[i].secret      = true;
        }
    }

    /// <summary>
    /// Resets LevelManager's record of the last level played. Initialise will then fall back to
    /// LevelPersistence screenshots instead of reusing lastLevelScreenshot, and FindUnlockedLevel
    /// will compare against an empty name.
    /// </summary>
    public void ClearPrevious()
    {
        LevelManager.instance.lastLevel                   = string.Empty;
        LevelManager.instance.lastLevelFirstTimeCompleted = false;
        LevelManager.instance.lastLevelScreenshot         = null;
        LevelManager.instance.callForBackup               = false;
    }

    /// <summary>
    /// FindLevel matches scene names across all three variants, so the research stage must be
    /// listed as a pin's levelName (or challenge or nightmare name). Returns null if it is not
    /// listed.
    /// </summary>
    public LevelPin GetResearchLevel()
    {
        return FindLevel("_stage RESEARCH");
    }

    /// <summary>
    /// Returns the first pin in levels order that is enabled and visible in the current mode. Demo
    /// mode applies only when a WebSocialConfig exists and reports isDemo. Returns null when every
    /// pin is filtered out, for example all disabled.
    /// </summary>
    public LevelPin GetFirstLevel()
    {
        bool demo   = false;

        if (WebSocialConfig.instance && WebSocialConfig.instance.isDemo)
        {
            demo = true;
        }

        for (int i=0;i<levels.Length;++i)
        {
            LevelPin pin = levels[i];

            if (pin.disabled)
                continue;

            if (pin.hideInDemo && demo)
                continue;

            if (pin.demoOnly && !demo)
                continue;

            return pin;
        }
        return null;
    }

    /// <summary>
    /// Same as Initialise(true).
    /// </summary>
    public void Initialise ()
    {
        Initialise(true);
    }

	/// <summary>
	/// Recounts campaign progress and refreshes the UI. Research trees are configured first, then
	/// every normal pin is scanned once for completion, screenshots, healed nodules and unlock
	/// state. Awards and stats are sent only after the whole scan, and ReloadAchievements comes
	/// after the awards so the panel shows them.
	/// </summary>
	public void Initialise(bool showUI)
    {
        // ---------------------------------------------------------------------------------------
        // Configure the campaign research
        ResearchResourceManager.instance.ConfigureResearchTrees();
        
        // ---------------------------------------------------------------------------------------
        // Gather all the levels
        List<string> levelNames = new List<string>();

        // Collects display names of normal pins that are not demo-only, followed by every co-op
        // pin.
        for (int i = 0; i < levels.Length; ++i)
        {
            if (!levels[i].demoOnly)
            {
                levelNames.Add(levels[i].name);
            }
        }

        for (int i = 0; i < coopLevels.Length; ++i)
        {
            levelNames.Add(coopLevels[i].name);
        }

        // ---------------------------------------------------------------------------------------
        // Let NewNexus know how many levels have been completed
        if (NNManager.instance)          NNManager.instance.SetTotalLevelsCompleted (instance.GetCompletedLevels());

        // ---------------------------------------------------------------------------------------
        // Count nodules healed

        int siteID          = 0;
        // highestLevel ends as the largest index in levels whose pin is unlocked, not a count.
        // Each later unlocked pin overwrites it, so with pins 0, 1 and 3 unlocked it ends at 3.
        int healedIDs       = 0;
        int highestLevel    = 0;

        int completed       = 0;

        // Only pins with a non-empty challenge or nightmare scene name add to these totals, so the
        // "all done" checks below compare against variants that exist.
        int challenges      = 0;
        int challengesDone  = 0;

        int nightmares      = 0;
        int nightmaresDone  = 0;
        
        for (int i = 0; i < levels.Length; ++i)
        {
            LevelPin pin    = levels [i];
            
            if (IsLevelCompleted(pin))      completed++;

            if (pin.challengeLevelName != string.Empty)
            {
                challenges++;
                
                if (IsLevelChallengeCompleted(pin))
                {
                    challengesDone++;
                }
            }
            
            if (pin.nightmareLevelName != string.Empty)
            {
                if (IsLevelNightmareCompleted(pin))
                {
                    nightmaresDone++;
                }
                
                nightmares++;
            }

            // CHALLENGE SCREENSHOT
            if (pin.challengeLevelName != string.Empty)
            {
                // The challenge screenshot becomes available once the normal variant is completed.
                // If the level just played was this pin's normal scene and left a screenshot, that
                // one is used. Otherwise the cached texture is kept, or loaded once from
                // LevelPersistence.
                if (IsLevelCompleted(pin))
                {
                    if (LevelManager.instance.lastLevel == pin.levelName && LevelManager.instance.lastLevelScreenshot)
                    {
                        pin.challengeScreenshot  = LevelManager.instance.lastLevelScreenshot;
                    }
                    else if (!pin.challengeScreenshot)
                    {
                        pin.challengeScreenshot  = LevelPersistence.GetScreenshot (pin.levelName, LevelType.CHALLENGE);
                    }
                }
            }

            // NIGHTMARE SCREENSHOT
            if (pin.nightmareLevelName != string.Empty)
            {
                // Same scheme one tier up: the nightmare screenshot appears after the challenge is
                // completed and prefers a fresh screenshot from the challenge scene just played.
                if (IsLevelChallengeCompleted (pin))
                {
                    if (LevelManager.instance.lastLevel == pin.challengeLevelName && LevelManager.instance.lastLevelScreenshot)
                    {
                        pin.nightmareScreenshot  = LevelManager.instance.lastLevelScreenshot;
                    }
                    else if (!pin.nightmareScreenshot)
                    {
                        pin.nightmareScreenshot  = LevelPersistence.GetScreenshot (pin.levelName, LevelType.NIGHTMARE);
                    }
                }
            }

            // NODULES
            for (int j = 0; j < pin.nodulesToHeal.Length; ++j)   
            {
                // With no WebSocial, nothing counts as healed, but siteID still advances for every
                // nodule id.
                if ((WebSocial.instance != null) && (WebSocial.instance.IsNoduleHealed(pin.nodulesToHeal[j])))
                {
                    healedIDs++;
                }
                
                siteID++;    
            }
            
            // Unlocked includes completed pins and pins with no requirement, so early pins usually
            // count.
            if (IsLevelUnlocked(levels[i]))
            {
                highestLevel    = i;
            }
        }

        // ---------------------------------------------------------------------------------------
        // Awards and stats

        if (completed    == levels.Length)      AchievementManager.instance.AwardAchievement("complete normal");
        // These equality checks also hold when a total is zero. With no challenge variants at all,
        // challengesDone == challenges is 0 == 0 and the challenge achievement is awarded.
        if (challengesDone  == challenges)      AchievementManager.instance.AwardAchievement("complete challenge");
        if (nightmaresDone== nightmares)        AchievementManager.instance.AwardAchievement("complete nightmare");

        // Any single completed nightmare variant earns this award.
        if (nightmaresDone > 0)
        {
            Debug.Log("COMPLETED A NIGHTMARE LEVEL");
            AchievementManager.instance.AwardAchievement("one nightmare level complete");
        }
        
        // Stats are written and saved only when SteamManager.STEAM_ENABLED is set. The three
        // counts are the ones gathered in the scan above.
        if (SteamManager.STEAM_ENABLED)
        {
            SteamManager.instance.SetStat("levels_completed", completed);
            SteamManager.instance.SetStat("challenges_completed", challengesDone);
            SteamManager.instance.SetStat("nightmares_completed", nightmaresDone);
            SteamManager.instance.SaveStats();
        }

        // Rebuilt after the awards above, so newly earned achievements appear in the panel.
        ReloadAchievements();

        ChatManager.instance.SetInGame (false);

        // ---------------------------------------------------------------------------------------
        // Lastly, remember the highest level we went to
        NNManager.instance.SetHighestLevelUnlocked (highestLevel);
    }

    /// <summary>
    /// Opens the co-op lobby. Connects only if neither connected nor connecting, so reopening does
    /// not start a second connection. Callbacks are cleared before being re-added so repeated opens
    /// do not stack duplicate handlers. cb runs when the lobby is closed.
    /// </summary>
    public void        ShowMultiplayerLobby (System.Action cb)
    {
        multiplayerLobby    = true;

        if (NetworkManager.connected == false && NetworkManager.connecting == false)
        {
            NetworkManager.instance.Connect();
        }

        NNListCreateCoop.instance.ClearCallbacks();
        NNListCreateCoop.instance.closeAction           += CloseMultiplayerLobby;
        NNListCreateCoop.instance.joinPlayerAction      += FindMultiplayerGame;
        NNListCreateCoop.instance.chooseGameAction      += JoinMultiplayerGame;
        NNListCreateCoop.instance.createGameAction      += CreateMultiplayerGame;

        NNManager.instance.SetMode(NNMODE.CREATE_COOP);

        multiplayerCloseCallback    = cb;
    }

    /// <summary>
    /// Runs the stored callback, if any, then returns the UI to the title mode.
    /// </summary>
    public void        CloseMultiplayerLobby ()
    {
        if (multiplayerCloseCallback != null)
        {
            multiplayerCloseCallback();
        }
        

        NNManager.instance.SetMode(NNMODE.TITLE);
    }

    /// <summary>
    /// Returns only whether the join request was issued. The actual outcome arrives later through
    /// GameJoined or GameJoinFailed.
    /// </summary>
    bool        FindMultiplayerGame (string name)
    {
        Debug.Log("FIND A GAME FOR: " + name);
        return NetworkManager.instance.JoinGameWithPlayer(name, GameJoined, GameJoinFailed);
    }

    /// <summary>
    /// The room name comes from the lobby list, where Update fills coopID from RoomInfo.name.
    /// </summary>
    public void        JoinMultiplayerGame (string name)
    {
        Debug.Log("JOIN GAME: " + name);
        NetworkManager.instance.JoinRoom(name, GameJoined, GameJoinFailed);
    }

    /// <summary>
    /// On success MultiplayerGameCreated runs; on failure the lobby panel shows that it cannot
    /// connect.
    /// </summary>
    public void        CreateMultiplayerGame ()
    {
       NetworkManager.instance.CreateGame(MultiplayerGameCreated, GameJoinFailed);
    }

    public void          StartMultiplayerGameFromLevelSelector()
    {
        StartCoroutine(DoStartMultiplayer());
    }

    /// <summary>
    /// Shows the panel in its connecting state and calls Connect unconditionally, then polls once
    /// per frame until connected and no longer connecting before creating a game. The wait has no
    /// time limit.
    /// </summary>
    IEnumerator DoStartMultiplayer()
    {
        NNListCreateCoop.instance.Show();
        NNListCreateCoop.instance.ShowConnecting();
        
        NetworkManager.instance.Connect();

        while (NetworkManager.connected == false || NetworkManager.connecting == true)
        {
            yield return null;
        }

        NetworkManager.instance.CreateGame(MultiplayerGameCreated, GameJoinFailed);
    }

    /// <summary>
    /// Clears the lobby flag so Update stops polling rooms. The panel is hidden only if
    /// LevelManager is already loading a level; otherwise it stays up.
    /// </summary>
    void        GameJoined()
    {
        multiplayerLobby    = false;

        if (LevelManager.instance.loadingLevel)
        {
            NNListCreateCoop.instance.Hide();
        }
    
        ChatManager.instance.ShowChatUI();
    }

    void        GameJoinFailed()
    {
        NNListCreateCoop.instance.CantConnect();
    }

    /// <summary>
    /// When the current scene is the level selector, the panel is hidden and peers are told to load
    /// the same selector scene, with chat opening automatically. Otherwise chat is shown and the
    /// level selector is loaded locally.
    /// </summary>
    void        MultiplayerGameCreated()
    {
        multiplayerLobby    = false;
        
        if (Level.instance && Level.instance.isLevelSelectorLevel)
        {
            NNListCreateCoop.instance.Hide();
            NetworkManager.instance.LoadRemoteLevelSelect(LevelManager.instance.levelSelectName);

            NNChat.instance.SetAutoOpen(true);
            ChatManager.instance.SetInGame (false);
            ChatManager.instance.ShowChatUI();
            
        }  
        else
        {
            ChatManager.instance.ShowChatUI();

            LevelManager.instance.LoadLevelSelect();
        }
    }

    public void FloatFinished()
    {
        
    }

	public void Update()
    {
        // Pushes the current research resource total to the diamond display every frame.
        NNDiamond.instance.SetResources(ResearchResourceManager.instance.resource);

        // ---------------------------------------------------------------------------------------
        // Update the lobby    
        if (multiplayerLobby && (Time.realtimeSinceStartup - lastRoomLoadTime > 1.0f))
        {
            // Real time is used, so the refresh runs even if timeScale is 0. With the last refresh
            // at 10.2 s, the next happens on the first frame after 11.2 s.
            lastRoomLoadTime    = Time.realtimeSinceStartup;
            
            // UpdateRooms is requested and availableRooms is then read straight away, so the list
            // shown is whatever NetworkManager holds at that moment.
            NetworkManager.instance.UpdateRooms();

            // The list is rebuilt from scratch on every refresh and handed whole to Setup,
            // replacing the previous entries.
            List<NNListCreateCoop.CoopGame>     games   = new List<NNListCreateCoop.CoopGame>();

            for (int i = 0; i < NetworkManager.instance.availableRooms.Count; ++i)
            {
                RoomInfo room = NetworkManager.instance.availableRooms[i];
        
                NNListCreateCoop.CoopGame   game    = new NNListCreateCoop.CoopGame();
           
                game.coopID     = room.name;
            
                // Each custom room property is optional. A missing key leaves the matching
                // CoopGame field at its default.
                if (room.customProperties.ContainsKey("p"))
                {
                    game._time  = (string) room.customProperties["p"]; 
                }

                if (room.customProperties.ContainsKey("pn"))
                {
                    // The "pn" value is parsed as an integer and added to the local ping: "40"
                    // with a local ping of 35 shows "75". int.Parse throws if the value is not a
                    // whole number, unlike the TryParse used for player pings below.
                    game._ping      = ((int.Parse((string) room.customProperties["pn"]) + PhotonNetwork.GetPing())).ToString();
                }
            
                if (room.customProperties.ContainsKey("owner"))
                {
                    game._owner    = (string) room.customProperties["owner"]; 
                }

                if (room.customProperties.ContainsKey("level"))
                {
                    string  stage       = (string) room.customProperties["level"];
                    // The room stores a scene name. FindLevelName turns it into the pin's display
                    // name, with a CHALLENGE or NIGHTMARE suffix for normal pins. An unknown or
                    // empty scene shows "Choosing...".
                    stage   = FindLevelName (stage);

                    if (string.IsNullOrEmpty (stage))
                    {
                        stage   = "Choosing...";
                    }

                    game._stage     = stage;
                }

                game._numPlayers    = room.playerCount;
                game._nPlayers      = game._numPlayers.ToString();
                // Whether joining is allowed is decided by NetworkManager for the local player and
                // this room.
                game._canJoin       = NetworkManager.instance.CanJoinRoom(PhotonNetwork.player, room);

                games.Add (game);
            }

            NNListCreateCoop.instance.Setup (games);
        }

        // ---------------------------------------------------------------------------------------
        // Update connection pings    
        if (NetworkManager.connected)
        {
            // Ping slots count only remote players, in playerList order, skipping the local
            // player. With a list of [A, local, B], A gets slot 0 and B gets slot 1.
            NNChat.instance.PingLocalPlayer(PhotonNetwork.GetPing());
            
            int slotID  = 0;
            
            for (int i = 0; i < PhotonNetwork.playerList.Length; ++i)
            {
                if (PhotonNetwork.playerList[i] != PhotonNetwork.player)
                {
                    int ping    = 0;
                    if (PhotonNetwork.playerList[i].customProperties.ContainsKey("pn"))
                    {   
                        // A missing or non-numeric "pn" leaves ping at 0, since TryParse outputs 0
                        // on failure.
                        int.TryParse ((string) PhotonNetwork.playerList[i].customProperties["pn"], out ping);
                    }

                    NNChat.instance.PingPlayer(slotID++, ping);
                }
            }
        }
        
        // Records only the first moment unsaved changes are seen. The stamp stays until a
        // successful save clears it, so the 1 s delay below is measured from the first change, not
        // the latest.
        if (lastChanged == 0f && WebSocial.instance != null && WebSocial.instance.UnsavedChanges())
        {
            lastChanged = Time.realtimeSinceStartup;
        }
        
        // A save starts only when all of these hold: online and authenticated, not customising,
        // changes pending for over 1 s, no save started in the last 5 s, both managers present,
        // and no save in flight. A change at 100 s can start a save from the first frame after 101
        // s.
        if (Social.localUser.authenticated && (Social.localUser as WebSocialLocalUser).offlineMode == false)
        {
            if (customising == false)
            {
                if (lastChanged != 0f && Time.realtimeSinceStartup - lastChanged > 1f)
                {
                    if (lastSaveTime == 0 || Time.realtimeSinceStartup - lastSaveTime > 5f) 
                    {
                        if((LevelManager.instance != null) && (WebSocial.instance != null))
                        {
                            if (LevelManager.instance.savingStatus == false)
                            {
                                // The stamp and the savingStatus flag are set before the request,
                                // so later frames do not start a second save. StatusSaved clears
                                // the flag when the server answers.
                                lastSaveTime    = Time.realtimeSinceStartup;
                                LevelManager.instance.savingStatus = true;
                                WebSocial.instance.SaveUpdatesToServer (StatusSaved);
                            }
                        }
                    }
                }
            }
        }

        // In mouse mode, F11 leaves fullscreen, and any menu button press switches input handling
        // to gamepad.
        if (XInput.inputType == XInput.InputType.MOUSE)
        {
            if (XInput.GetKeyDown(KeyCode.F11) && Screen.fullScreen)
            {
                GameGUIManager.instance.SetWindowed();
            }
            
            if (XInput.menuDown || XInput.menuUp)
            {
                XInput.currentInputType     = XInput.InputType.GAMEPAD;
            }
        }

        if (chatFocus)
        {
            GUI.FocusControl("CHAT INPUT");
            chatFocus  = false;
        }
    }

    /// <summary>
    /// On success, lastChanged is cleared only if the save started after the changes were first
    /// noticed. lastSaveTime is then reset to 0, so a later change is not held back by the 5 s gap.
    /// On failure both stamps stay, so Update retries once 5 s have passed since the failed save
    /// began. savingStatus is cleared either way.
    /// </summary>
    void StatusSaved(bool success, string error)
    {
        if (success)
        {
            if (lastSaveTime > lastChanged)     
                lastChanged = 0f;
            
            lastSaveTime = 0;
        }
        else
        {
            Debug.LogError("Error saving progress: " + error);
        }

        LevelManager.instance.savingStatus = false;
    }

    /// <summary>
    /// Wipes local progress for every pin in all three arrays. For each of the normal, challenge
    /// and nightmare scene names, it deletes the completion and score keys (spaces removed) and
    /// each species' "encountered-" key (id used as-is). It then saves the prefs and reruns
    /// Initialise so counts, screenshots and UI reflect the wiped state.
    /// </summary>
    public void ClearLevelProgress()
    {
        for (int i = 0; i < levels.Length; ++i)
        {
            if (XPlayerPrefs.HasKey ("level-completed-" + levels[i].levelName.Replace(" ", string.Empty)))             XPlayerPrefs.DeleteKey("level-completed-" + levels[i].levelName.Replace(" ", string.Empty));
            if (XPlayerPrefs.HasKey ("level-score-" + levels[i].levelName.Replace(" ", string.Empty)))                XPlayerPrefs.DeleteKey("level-score-" + levels[i].levelName.Replace(" ", string.Empty));
            
            if (XPlayerPrefs.HasKey ("level-completed-" + levels[i].challengeLevelName.Replace(" ", string.Empty)))   XPlayerPrefs.DeleteKey("level-completed-" +levels[i].challengeLevelName.Replace(" ", string.Empty));
            if (XPlayerPrefs.HasKey ("level-score-" + levels[i].challengeLevelName.Replace(" ", string.Empty)))       XPlayerPrefs.DeleteKey("level-score-" + levels[i].challengeLevelName.Replace(" ", string.Empty));

            if (XPlayerPrefs.HasKey ("level-completed-" + levels[i].nightmareLevelName.Replace(" ", string.Empty)))   XPlayerPrefs.DeleteKey("level-completed-" + levels[i].nightmareLevelName.Replace(" ", string.Empty));
            if (XPlayerPrefs.HasKey ("level-score-" + levels[i].nightmareLevelName.Replace(" ", string.Empty)))       XPlayerPrefs.DeleteKey("level-score-" + levels[i].nightmareLevelName.Replace(" ", string.Empty));

            for (int j = 0; j < levels[i].speciesInLevel.Length; ++j)
            {
                if (XPlayerPrefs.HasKey ("encountered-" + levels[i].speciesInLevel[j]))
                {
                    XPlayerPrefs.DeleteKey("encountered-" + levels[i].speciesInLevel[j]);
                }
            }

            for (int j = 0; j < levels[i].speciesInChallenge.Length; ++j)
            {
                if (XPlayerPrefs.HasKey ("encountered-" + levels[i].speciesInChallenge[j]))
                {
                    XPlayerPrefs.DeleteKey("encountered-" + levels[i].speciesInChallenge[j]);
                }
            }

            for (int j = 0; j < levels[i].speciesInNightmare.Length; ++j)
            {
                if (XPlayerPrefs.HasKey ("encountered-" + levels[i].speciesInNightmare[j]))
                {
                    XPlayerPrefs.DeleteKey("encountered-" + levels[i].speciesInNightmare[j]);
                }
            }
        }

        for (int i = 0; i < coopLevels.Length; ++i)
        {
            if (XPlayerPrefs.HasKey ("level-completed-" + coopLevels[i].levelName.Replace(" ", string.Empty)))             XPlayerPrefs.DeleteKey("level-completed-" + coopLevels[i].levelName.Replace(" ", string.Empty));
            if (XPlayerPrefs.HasKey ("level-score-" + coopLevels[i].levelName.Replace(" ", string.Empty)))                XPlayerPrefs.DeleteKey("level-score-" + coopLevels[i].levelName.Replace(" ", string.Empty));
            
            if (XPlayerPrefs.HasKey ("level-completed-" + coopLevels[i].challengeLevelName.Replace(" ", string.Empty)))   XPlayerPrefs.DeleteKey("level-completed-" + coopLevels[i].challengeLevelName.Replace(" ", string.Empty));
            if (XPlayerPrefs.HasKey ("level-score-" + coopLevels[i].challengeLevelName.Replace(" ", string.Empty)))       XPlayerPrefs.DeleteKey("level-score-" + coopLevels[i].challengeLevelName.Replace(" ", string.Empty));

            if (XPlayerPrefs.HasKey ("level-completed-" + coopLevels[i].nightmareLevelName.Replace(" ", string.Empty)))   XPlayerPrefs.DeleteKey("level-completed-" + coopLevels[i].nightmareLevelName.Replace(" ", string.Empty));
            if (XPlayerPrefs.HasKey ("level-score-" + coopLevels[i].nightmareLevelName.Replace(" ", string.Empty)))       XPlayerPrefs.DeleteKey("level-score-" + coopLevels[i].nightmareLevelName.Replace(" ", string.Empty));
            
            for (int j = 0; j < coopLevels[i].speciesInLevel.Length; ++j)
            {
                if (XPlayerPrefs.HasKey ("encountered-" + coopLevels[i].speciesInLevel[j]))
                {
                    XPlayerPrefs.DeleteKey("encountered-" + coopLevels[i].speciesInLevel[j]);
                }
            }

            for (int j = 0; j < coopLevels[i].speciesInChallenge.Length; ++j)
            {
                if (XPlayerPrefs.HasKey ("encountered-" + coopLevels[i].speciesInChallenge[j]))
                {
                    XPlayerPrefs.DeleteKey("encountered-" + coopLevels[i].speciesInChallenge[j]);
                }
            }

            for (int j = 0; j < coopLevels[i].speciesInNightmare.Length; ++j)
            {
                if (XPlayerPrefs.HasKey ("encountered-" + coopLevels[i].speciesInNightmare[j]))
                {
                    XPlayerPrefs.DeleteKey("encountered-" + coopLevels[i].speciesInNightmare[j]);
                }
            }
        }

        for (int i = 0; i < secretLevels.Length; ++i)
        {
            if (XPlayerPrefs.HasKey ("level-completed-" + secretLevels[i].levelName.Replace(" ", string.Empty)))             XPlayerPrefs.DeleteKey("level-completed-" + secretLevels[i].levelName.Replace(" ", string.Empty));
            if (XPlayerPrefs.HasKey ("level-score-" + secretLevels[i].levelName.Replace(" ", string.Empty)))                XPlayerPrefs.DeleteKey("level-score-" + secretLevels[i].levelName.Replace(" ", string.Empty));
            
            if (XPlayerPrefs.HasKey ("level-completed-" + secretLevels[i].challengeLevelName.Replace(" ", string.Empty)))   XPlayerPrefs.DeleteKey("level-completed-" + secretLevels[i].challengeLevelName.Replace(" ", string.Empty));
            if (XPlayerPrefs.HasKey ("level-score-" + secretLevels[i].challengeLevelName.Replace(" ", string.Empty)))       XPlayerPrefs.DeleteKey("level-score-" + secretLevels[i].challengeLevelName.Replace(" ", string.Empty));

            if (XPlayerPrefs.HasKey ("level-completed-" + secretLevels[i].nightmareLevelName.Replace(" ", string.Empty)))   XPlayerPrefs.DeleteKey("level-completed-" + secretLevels[i].nightmareLevelName.Replace(" ", string.Empty));
            if (XPlayerPrefs.HasKey ("level-score-" + secretLevels[i].nightmareLevelName.Replace(" ", string.Empty)))       XPlayerPrefs.DeleteKey("level-score-" + secretLevels[i].nightmareLevelName.Replace(" ", string.Empty));

            for (int j = 0; j < secretLevels[i].speciesInLevel.Length; ++j)
            {
                if (XPlayerPrefs.HasKey ("encountered-" + secretLevels[i].speciesInLevel[j]))
                {
                    XPlayerPrefs.DeleteKey("encountered-" + secretLevels[i].speciesInLevel[j]);
                }
            }

            for (int j = 0; j < secretLevels[i].speciesInChallenge.Length; ++j)
            {
                if (XPlayerPrefs.HasKey ("encountered-" + secretLevels[i].speciesInChallenge[j]))
                {
                    XPlayerPrefs.DeleteKey("encountered-" + secretLevels[i].speciesInChallenge[j]);
                }
            }

            for (int j = 0; j < secretLevels[i].speciesInNightmare.Length; ++j)
            {
                if (XPlayerPrefs.HasKey ("encountered-" + secretLevels[i].speciesInNightmare[j]))
                {
                    XPlayerPrefs.DeleteKey("encountered-" + secretLevels[i].speciesInNightmare[j]);
                }
            }
        }

        // Flushed before Initialise so the recount runs after the deletions are written.
        XPlayerPrefs.Save();

        Initialise();
        accessAll               = false;
    }

    /// <summary>
    /// Completion is looked up by scene name through LevelManager. The challenge and nightmare
    /// variants below use their own scene names the same way.
    /// </summary>
    public    bool IsLevelCompleted(LevelPin pin)
    {
        return LevelManager.IsLevelCompleted(pin.levelName);
    }
    
    public    bool IsLevelChallengeCompleted(LevelPin pin)
    {
        return LevelManager.IsLevelCompleted(pin.challengeLevelName);
    }

    public    bool IsLevelNightmareCompleted(LevelPin pin)
    {
        return LevelManager.IsLevelCompleted(pin.nightmareLevelName);
    }
    
    /// <summary>
    /// Reads the stored best score from "level-score-" plus the variant's scene name with spaces
    /// removed. A missing key, or a type outside the three handled, gives 0.
    /// </summary>
    public    int GetScore(LevelPin pin, LevelType type)
    {
        int score   = 0;

        switch (type)
        {
        case LevelType.NORMAL:
            score   = XPlayerPrefs.GetInt ("level-score-" + pin.levelName.Replace(" ", string.Empty), 0);
            break;

        case LevelType.CHALLENGE:
            score   = XPlayerPrefs.GetInt ("level-score-" + pin.challengeLevelName.Replace(" ", string.Empty), 0);
            break;

        case LevelType.NIGHTMARE:
            score   = XPlayerPrefs.GetInt ("level-score-" + pin.nightmareLevelName.Replace(" ", string.Empty), 0);
            break;
        }
        return score;
    }

    /// <summary>
    /// Sums stars over normal pins only. Challenge and nightmare stars are added only for pins that
    /// name those variants, so co-op and secret pins never contribute.
    /// </summary>
    public    int GetTotalStars()
    {
        int total               = 0;
    
        for (int i=0;i<levels.Length;++i)
        {
            total   += GetLevelStars (levels[i], LevelType.NORMAL);
           
            if (!string.IsNullOrEmpty (levels[i].challengeLevelName))
            {
                total   += GetLevelStars (levels[i], LevelType.CHALLENGE);
            }
            
            if (!string.IsNullOrEmpty (levels[i].nightmareLevelName))
            {
                total   += GetLevelStars (levels[i], LevelType.NIGHTMARE);
            }
        }
        return total;
    }

    /// <summary>
    /// An uncompleted variant always gives 0 stars. A score of -1 (the default) means the saved
    /// score is used; a caller can pass a fresh score instead. The loop keeps one plus the last
    /// index met, so with {5, 10, 20}, score 12 meets 5 and 10 and gives 2, while score 4 gives 0.
    /// </summary>
    public    int     GetLevelStars(LevelPin pin, LevelType type, int score=-1)
    {
        if (type == LevelType.NORMAL && IsLevelCompleted (pin) == false)
            return 0;

        if (type == LevelType.CHALLENGE && IsLevelChallengeCompleted (pin) == false)
            return 0;
        
        if (type == LevelType.NIGHTMARE && IsLevelNightmareCompleted (pin) == false)
            return 0;

        if (score < 0)
            score   = GetScore (pin, type);
       
        int[]  thresholds;

        switch (type)
        {
        case LevelType.NORMAL:
           
            thresholds  = pin.starScoreThresholds;
            break;
            
        case LevelType.CHALLENGE:
            
            thresholds  = pin.starScoreThresholdsChallenge;
            break;
            
        case LevelType.NIGHTMARE:
            
            thresholds  = pin.starScoreThresholdsNightmare;
            break;

        default:
            return 0;
        }
        
        int     stars   = 0;

        for (int j = 0; j < thresholds.Length; ++j)
        {
            if (score >= thresholds [j])
            {
                stars   = (j + 1);
            }
        }

        return stars;
    }

    /// <summary>
    /// Returns the pin's own array, not a copy. For a type outside the three, it returns a
    /// one-element array holding 0.
    /// </summary>
    public      int[]  GetLevelStarScoreThresholds(LevelPin pin, LevelType type)
    {
        switch (type)
        {
        case LevelType.NORMAL:
            
            return pin.starScoreThresholds;
            
        case LevelType.CHALLENGE:
            
            return pin.starScoreThresholdsChallenge;
            
        case LevelType.NIGHTMARE:
            
            return pin.starScoreThresholdsNightmare;
            
        default:
            return new int[1];
        }
    }
    
    /// <summary>
    /// A completed pin is always unlocked. A pin with no requirement is unlocked, and outside play
    /// mode every pin counts as unlocked. Otherwise unlocking needs the requirement's completion
    /// key to exist in XPlayerPrefs.
    /// </summary>
    public    bool IsLevelUnlocked(LevelPin pin)
    {
        if (IsLevelCompleted(pin))
            return true;

        bool    unlocked    = true;
    
        if (pin.requirementName != null && pin.requirementName != string.Empty)
        {
            if (Application.isPlaying)
            {
                unlocked    = XPlayerPrefs.HasKey("level-completed-" + pin.requirementName);
            }
        }
	    return unlocked;
    }

    /// <summary>
    /// Loads by display name and variant. The component is re-enabled first, and the chosen Load*
    /// call disables it again once loading is handed to LevelManager. If FindLevelByName returns
    /// null, the Load* methods do nothing.
    /// </summary>
    public void LoadLevel(string name, LevelType difficulty)
    {
        UICamera.selectedObject = null;
        
        if (enabled == false)
        {
            enabled = true;
        }

        float   fade    = 0f;

        switch (difficulty)
        {
        case LevelType.NORMAL:

            LoadLevel (FindLevelByName(name), false);
            break;

        case LevelType.CHALLENGE:

            LoadLevelChallenge (FindLevelByName(name), false);
            break;

        case LevelType.NIGHTMARE:

            LoadLevelNightmare (FindLevelByName(name), false);
            break;
        }

        levelLoadStartTime += fade;

        LevelManager.instance.DelayLoading (fade);
    }

    /// <summary>
    /// Returns the first enabled normal pin whose requirement is the level just played
    /// (LevelManager.lastLevel with spaces removed), meaning the pin that level unlocks. Returns
    /// null when none matches.
    /// </summary>
    public LevelPin     FindUnlockedLevel(LevelPin pin)
    {
        LevelPin unlock = null;

        for (int i = 0; i < levels.Length;++i)
        {
            if (levels[i].disabled)
                continue;
            
            if (levels[i].requirementName == LevelManager.instance.lastLevel.Replace (" ", string.Empty))
            {
                unlock  = levels[i];
                break;
            }
        }
        return unlock;
    }

    /// <summary>
    /// Matches display names, searching normal, then co-op, then secret pins. The first match wins,
    /// so a duplicate name in a later array is never returned.
    /// </summary>
    public LevelPin FindLevelByName(string name)
    {
        for (int i = 0; i < levels.Length;++i)
        {
           if (levels[i].name == name)
           {
                return levels[i];
           }
        }

        for (int i = 0; i < coopLevels.Length;++i)
        {
            if (coopLevels[i].name == name)
            {
                return coopLevels[i];
            }
        }

        for (int i = 0; i < secretLevels.Length; ++i)
        {
            if (secretLevels[i].name == name)
            {
                return secretLevels[i];
            }
        }
        
        return null;
    }

    public void LoadLevel(LevelPin l)
    {
        LoadLevel (l, false);
    }

    /// <summary>
    /// Maps a scene name to a display name. On normal pins a challenge or nightmare scene gets a
    /// suffix, so a pin named "Alpha" returns "Alpha CHALLENGE" for its challenge scene. Co-op and
    /// secret pins match only their levelName. No match returns an empty string.
    /// </summary>
    public string FindLevelName(string name)
    {
        for (int i = 0; i < levels.Length;++i)
        {
            if (levels[i].levelName == name)
            {
                return levels[i].name;
            }
            
            if (levels[i].challengeLevelName == name)
            {
                return levels[i].name + " CHALLENGE";
            }
            
            if (levels[i].nightmareLevelName == name)
            {
                return levels[i].name + " NIGHTMARE";
            }
        }

        for (int i = 0; i < coopLevels.Length;++i)
        {
            if (coopLevels[i].levelName == name)
            {
                return coopLevels[i].name;
            }
        }

        for (int i = 0; i < secretLevels.Length;++i)
        {
            if (secretLevels[i].levelName == name)
            {
                return secretLevels[i].name;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Same search order as FindLevelName, but returns the owning pin for any variant of a normal
    /// pin, and for the normal scene of co-op and secret pins. Returns null when nothing matches.
    /// </summary>
    public LevelPin FindLevel(string name)
    {
        for (int i = 0; i < levels.Length;++i)
        {
            if (levels[i].levelName == name)
            {
                return levels[i];
            }
            
            if (levels[i].challengeLevelName == name)
            {
                return levels[i];
            }
            
            if (levels[i].nightmareLevelName == name)
            {
                return levels[i];
            }
        }

        for (int i = 0; i < coopLevels.Length;++i)
        {
            if (coopLevels[i].levelName == name)
            {
                return coopLevels[i];
            }
        }

        for (int i = 0; i < secretLevels.Length;++i)
        {
            if (secretLevels[i].levelName == name)
            {
                return secretLevels[i];
            }
        }

        return null;
    }
    
    /// <summary>
    /// Searches normal pins only. Any other or unknown scene name returns NORMAL, so the result
    /// alone cannot tell an unknown name from a normal level.
    /// </summary>
    public LevelType FindLevelType(string name)
    {
        for (int i = 0; i < levels.Length;++i)
        {
            if (levels[i].levelName == name)
            {
                return LevelType.NORMAL;
            }
            
            if (levels[i].challengeLevelName == name)
            {
                return LevelType.CHALLENGE;
            }
            
            if (levels[i].nightmareLevelName == name)
            {
                return LevelType.NIGHTMARE;
            }
        }
        
        return LevelType.NORMAL;
    }
    
    /// <summary>
    /// Entry point for a scene name received from the network. The first variant match in normal,
    /// co-op, then secret pins picks the matching Load* method. A name that matches nothing loads
    /// nothing.
    /// </summary>
    public void RemoteLoadLevel(string name, bool background)
    {
        for (int i = 0; i < levels.Length;++i)
        {
            if (levels[i].levelName == name)
            {
                LoadLevel (levels[i], background);
                return;
            }
            
            if (levels[i].challengeLevelName == name)
            {
                LoadLevelChallenge (levels[i], background);
                return;
            }
            
            if (levels[i].nightmareLevelName == name)
            {
                LoadLevelNightmare (levels[i], background);
                return;
            }
        }

        for (int i = 0; i < coopLevels.Length;++i)
        {
            if (coopLevels[i].levelName == name)
            {
                LoadLevel (coopLevels[i], background);
                return;
            }
            
            if (coopLevels[i].challengeLevelName == name)
            {
                LoadLevelChallenge (coopLevels[i], background);
                return;
            }
            
            if (coopLevels[i].nightmareLevelName == name)
            {
                LoadLevelNightmare (coopLevels[i], background);
                return;
            }
        }

        for (int i = 0; i < secretLevels.Length;++i)
        {
            if (secretLevels[i].levelName == name)
            {
                LoadLevel (secretLevels[i], background);
                return;
            }
            
            if (secretLevels[i].challengeLevelName == name)
            {
                LoadLevelChallenge (secretLevels[i], background);
                return;
            }
            
            if (secretLevels[i].nightmareLevelName == name)
            {
                LoadLevelNightmare (secretLevels[i], background);
                return;
            }
        }
    }

    /// <summary>
    /// Looks up by scene name (not display name). An unknown name gives null, which LoadLevel
    /// ignores.
    /// </summary>
    public void LoadSecretLevel(string name)
    {
        LoadLevel (FindLevel(name), false);
    }

    /// <summary>
    /// When this client is connected and master, peers are told to load the same scene before the
    /// local load starts. The loading screen fields are set before LevelManager.LoadLevel is
    /// called, which receives !background as its second argument. Disabling this component stops
    /// its Update and OnGUI, pausing lobby polling and autosave until something re-enables it.
    /// </summary>
    public void LoadLevel(LevelPin l, bool background)
    {
        if (l != null)
        {
            levelLoadStartTime      = Time.realtimeSinceStartup;
            
            if (NetworkManager.connected && NetworkManager.isMaster)
            {
                NetworkManager.instance.LoadRemoteCampaignLevel(l.levelName, background);
            }

            LevelManager.instance.enabled = true;

            LevelManager.instance.loadingLevelSpecies     = l.speciesInLevel;
            LevelManager.instance.loadingLevelTitle       = l.name;
            LevelManager.instance.loadingLevelIntro       = true;

            HintManager.instance.GenerateLoadingHint(LevelSpecifics.LevelType.NORMAL);
            LevelManager.instance.LoadLevel(l.levelName, !background, false);

            this.enabled = false;
        }
    }

    /// <summary>
    /// Challenge variant of the load: uses the challenge scene, species list and hint type, and
    /// appends " (Challenge)" to the loading title.
    /// </summary>
    public void LoadLevelChallenge(LevelPin l, bool background)
    {
        if (l != null)
        {
            levelLoadStartTime      = Time.realtimeSinceStartup;
            
            if (NetworkManager.connected && NetworkManager.isMaster)
            {
                NetworkManager.instance.LoadRemoteCampaignLevel(l.challengeLevelName, false);
            }
            
            LevelManager.instance.enabled = true;
     
            LevelManager.instance.loadingLevelSpecies     = l.speciesInChallenge;
            LevelManager.instance.loadingLevelTitle       = l.name + " (Challenge)";
            LevelManager.instance.loadingLevelIntro       = true;
            
            HintManager.instance.GenerateLoadingHint(LevelSpecifics.LevelType.CHALLENGE);
            LevelManager.instance.LoadLevel(l.challengeLevelName, !background, false);
            
            this.enabled = false;
        }
    }

    /// <summary>
    /// Nightmare variant of the load: uses the nightmare scene, species list and hint type, and
    /// appends " (Nightmare)" to the loading title.
    /// </summary>
    public void LoadLevelNightmare(LevelPin l, bool background)
    {
        if (l != null)
        {
            levelLoadStartTime      = Time.realtimeSinceStartup;
            
            if (NetworkManager.connected && NetworkManager.isMaster)
            {
                NetworkManager.instance.LoadRemoteCampaignLevel(l.nightmareLevelName, false);
            }

            LevelManager.instance.enabled = true;

            LevelManager.instance.loadingLevelSpecies     = l.speciesInNightmare;
            LevelManager.instance.loadingLevelTitle       = l.name + " (Nightmare)";
            LevelManager.instance.loadingLevelIntro       = true;
            
            HintManager.instance.GenerateLoadingHint(LevelSpecifics.LevelType.NIGHTMARE);
            LevelManager.instance.LoadLevel(l.nightmareLevelName, !background, false);
            
            this.enabled = false;
        }
    }

    /// <summary>
    /// Rebuilds the achievement panel from AchievementManager. The panel and its callbacks are
    /// reset first so repeated calls do not duplicate entries or handlers. An entry is flagged as
    /// claimable when it has not been claimed yet.
    /// </summary>
    public    void ReloadAchievements()
    {
        achievements   = AchievementManager.instance.GetAchievements();

        NNAchievement.instance.Reset();
        NNAchievement.instance.ClearCallbacks();
        NNAchievement.instance.claimAchievementAction  += AchievementManager.instance.ClaimAchivement;

        for (int i = 0; i < achievements.Count; ++i)
        {
            AchievementManager.Achievement a    = achievements[i];
            NNAchievement.instance.AddAchievement(a.friendlyName, a.description, a.icon, a.color, a.rewardAmount, !AchievementManager.instance.IsAchievementClaimed(a.name));
        }
    }

    /// <summary>
    /// Counts every completed variant of normal pins plus completed secret pins (normal variant
    /// only). Co-op pins are not counted. One pin with all three variants done plus one finished
    /// secret pin gives 4.
    /// </summary>
    public    int GetCompletedLevels()
    {
        int     ret     = 0;

        for (int i = 0; i < levels.Length; ++i)
        {
            if (IsLevelCompleted(levels[i]))
                ret++;
            
            if (levels[i].challengeLevelName != string.Empty && IsLevelChallengeCompleted(levels[i]))
                 ret++;
            
            if (levels[i].nightmareLevelName != string.Empty && IsLevelNightmareCompleted(levels[i]))
                ret++;
        }

        for (int i = 0; i < secretLevels.Length; ++i)
        {
            if (IsLevelCompleted(secretLevels[i]))
                ret++;
        }

        return ret;
    }

    /// <summary>
    /// The skin is set on every OnGUI call. While a save is in flight, a label 256 units wide is
    /// drawn centred horizontally: at a screen width of 1920 and scale 1, x = 960 - 128 = 832.
    /// </summary>
    public void OnGUI()
    {
        GUI.skin    = ObjectManager.instance.skin;

        if ((LevelManager.instance != null) && LevelManager.instance.savingStatus)
        {
            GUI.color   = Color.white;
            GUI.Label(new Rect(Screen.width / 2 - 128 * XGUI.gscale,
                32 * XGUI.gscale, 256 * XGUI.gscale, 196 * XGUI.gscale), "SAVING...");
        }
    }
}
