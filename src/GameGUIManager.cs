/*
 * Drives the game's immediate-mode HUD, pause menu and option screens from one scene component,
 * and keeps player settings in PlayerPrefs. Awake and Start both run CheckPreferences, which sends
 * most stored values through the Set* methods, so each one is applied and written back. Update
 * reads pause and dismiss input, opens queued info buttons one at a time, and feeds health and
 * wave numbers to the dashboard widgets while a level is in progress. OnGUI draws either the pause
 * menu, whose sub-page is chosen by the show* flags, or the in-game HUD, which includes the camera
 * zoom onto an info button. AudioListener.volume is kept as the product of the master, effects,
 * effects-modifier, dialogue-ducking and global mute factors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameGUIManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for the instance property. Awake sets it directly, so the scene search in the
    /// getter only runs when something asks before this component has woken.
    /// </summary>
    private static GameGUIManager _instance;
    /// <summary>
    /// Static, so it keeps its value across scene loads. CheckPreferences fills it only while its
    /// width is still 0. It holds the confirmed resolution, which the display options compare with
    /// the pending selection and which CancelResolution and SetWindowed go back to.
    /// </summary>
    public static Resolution currentResolution;

    public Material additiveMaterial;

    /// <summary>
    /// When set, OnGUI stops after the pause-menu check, UpdateWaveGUI does nothing, HideObjectGUI
    /// reports true and hideIncidentalGUI is true.
    /// </summary>
    internal bool hideGUI;
    /// <summary>
    /// Kept in step with the main camera's culling of the floating GUI layer by HideHealthBars and
    /// ShowHealthBars. While set, OnGUI skips both health-bar passes and DrawWaveInterface skips
    /// the incoming-wave GUI.
    /// </summary>
    private bool hideHealthBars;
    /// <summary>
    /// Cached in Start from the implicit bool conversion of each scene singleton. OnGUI,
    /// UpdateHealthGUI and HideObjectGUI test these before dereferencing the matching instance.
    /// </summary>
    private bool haveCampaignMap, haveShuttle, haveShop;

    /// <summary>
    /// Mirrors the "PauseInBG" preference. SetPauseInBG turns it into Application.runInBackground =
    /// !value while offline.
    /// </summary>
    internal bool pauseInBG = true;

    /// <summary>
    /// Countdown in seconds. Update subtracts deltaTime and, once it drops below zero, re-sorts the
    /// stats by health and resets it to 1, so the sort runs about once a second instead of every
    /// frame.
    /// </summary>
    private float lastSort = 1;

    #region around in-world GUI

    /// <summary>
    /// Static so it can be set while no manager exists. It is multiplied into every
    /// AudioListener.volume computed here and into GetDialogueVolume.
    /// </summary>
    public static float globalMuteModifier = 1;

    /// <summary>
    /// Lazy accessor. When Awake has not run yet, it searches the scene once and caches the result.
    /// If no component exists it returns null, which is why SetGlobalMuteModifier tests it.
    /// </summary>
    public static GameGUIManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(GameGUIManager)) as GameGUIManager;
            }

            return _instance;
        }
    }

    /// <summary>
    /// Treats rect.x and rect.y as distances back from the right and bottom screen edges, and keeps
    /// the size. Example on a 1920x1080 screen: (100, 50, 80, 40) becomes (1820, 1030, 80, 40), so
    /// the rect sits fully on screen only when x &gt;= width and y &gt;= height.
    /// </summary>
    public static Rect BottomRightMinusRect(Rect rect)
    {
        return new Rect(Screen.width - rect.x, Screen.height - rect.y, rect.width, rect.height);
    }

    /// <summary>
    /// Duration of infoButtonShrinkCurve, taken in Start from its last key. A clicked info button
    /// delays the camera move by this much, and a button opened automatically has its activation
    /// time set back by the same amount.
    /// </summary>
    private float buttonHideTime;
    public AnimationCurve bounceForAttention;
    public AnimationCurve interactExpandCurve;

    public Rect skipIntroRect;
    public Texture2D skipIntroIcon;

    public Rect gamepadSelectRect;
    public Rect gamepadToggleSelectRect;

    public Texture2D gamepadSelectIcon, gamepadMoveIcon;

    public AudioClip clickSound;
    public AudioClip clickSoundHeavy;
    public AudioClip failClickSound;
    public AudioClip screenshotSound;
    public AudioClip diamondCollectSound;
    public AudioClip corpseWinJackpot;

    /// <summary>
    /// Time.time at which the last info zoom ended. Update waits more than 10 seconds after it
    /// before opening the next queued info button by itself.
    /// </summary>
    internal float lastZoomFinished;
    /// <summary>
    /// When set, Escape, the gamepad close button and UnPause call this instead of unpausing, so a
    /// sub-menu opened from outside can close itself first.
    /// </summary>
    internal Action hideMenuCallback;

    #endregion
    #region low health

    /// <summary>
    /// Clears only the floating GUI layer's bit from the main camera's culling mask, so world-space
    /// bars on that layer stop rendering. The flag also stops OnGUI from drawing bars. With no main
    /// camera only the flag changes.
    /// </summary>
    public void HideHealthBars()
    {
        hideHealthBars = true;
        if (Camera.main)
        {
            Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("FLOATING GUI"));
        }
    }

    /// <summary>
    /// Reverse of HideHealthBars: sets the same layer bit back with |=, leaving the other layers in
    /// the mask untouched.
    /// </summary>
    public void ShowHealthBars()
    {
        hideHealthBars = false;
        if (Camera.main)
        {
            Camera.main.cullingMask |= (1 << LayerMask.NameToLayer("FLOATING GUI"));
        }
    }

    private bool havePlayer { get { return Player.me != null; } }

    #endregion
    #region sounds

    /// <summary>
    /// Plays a clip once from a temporary GameObject placed at pos. The object is destroyed after
    /// clip.length seconds, which is the clip's duration at normal pitch. Outside play mode nothing
    /// is created.
    /// </summary>
    public void PlayGUISound(AudioClip clip, Vector3 pos, float volume)
    {
        if (Application.isPlaying)
        {
            var oneShotGO = new GameObject("One shot audio");
            oneShotGO.transform.position = pos;
            var source = (AudioSource)oneShotGO.AddComponent(typeof(AudioSource));
            // Lets the sound play while AudioListener.pause is set, so menu clicks stay audible
            // when the game's audio is paused.
            source.ignoreListenerPause = true;
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(oneShotGO, clip.length);
        }
    }

    /// <summary>
    /// Places the sound at the orbit camera, so callers that have no world position still get it
    /// played next to the listener.
    /// </summary>
    public void PlayGUISound(AudioClip clip, float volume)
    {
        PlayGUISound(clip, MouseOrbitAndZoomCamera.instance.transform.position, volume);
    }

    /// <summary>
    /// With no arguments the heavy clip is played, because soft defaults to false. Every click
    /// overload uses volume 0.5.
    /// </summary>
    public void ClickSound()
    {
        ClickSound(false);
    }

    public void ClickSound(Vector3 pos)
    {
        ClickSound(pos, false);
    }

    /// <summary>
    /// soft = true picks clickSound and false picks clickSoundHeavy.
    /// </summary>
    public void ClickSound(Vector3 pos, bool soft)
    {
        PlayGUISound(soft ? clickSound : clickSoundHeavy, pos, 0.5f);
    }

    public void ClickSound(bool soft)
    {
        PlayGUISound(soft ? clickSound : clickSoundHeavy, 0.5f);
    }

    public void FailClickSound()
    {
        PlayGUISound(failClickSound, 0.5f);
    }

    #endregion
    #region PLAYER PREFERENCES

    /// <summary>
    /// Volume fields hold 0..1 values from the sound sliders. effectsVolumeModifier is a
    /// runtime-only factor that is never saved. duckingFromDialogue stays 1 except while
    /// MuteNonDialogue has lowered it.
    /// </summary>
    internal float masterVolume = 1;
    internal float musicVolume = 1;
    internal float dialogueVolume = 1;
    internal float voiceVolume = 1;
    internal float effectsVolume = 1;
    internal float effectsVolumeModifier = 1;
    /// <summary>
    /// Look sensitivities are multipliers limited by the control-option sliders to 0.02..2.0; 1 is
    /// shown as 100%.
    /// </summary>
    internal float mouseSensitivity = 1;
    internal float gamepadLookSensitivity = 1;
    internal float duckingFromDialogue = 1;

    /// <summary>
    /// Loads every saved setting, using a default when the key is missing, and mostly applies it
    /// through the same setter the menu uses. Those setters save again, so after one run the keys
    /// exist. Automatic quality is applied first because, when it is on, the individual graphics
    /// toggles and the stored quality level are left alone. Runs from both Awake and Start.
    /// </summary>
    public void CheckPreferences()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        // setup = true stops SetAutomaticQuality from recording the current quality level while
        // preferences are still loading.
        SetAutomaticQuality(PlayerPrefs.GetInt("automaticQuality", 1) == 1, true);

        if (!automaticQuality)
        {
            SetVsync(PlayerPrefs.GetInt("vsync", 1) == 1);
            SetSSAO(PlayerPrefs.GetInt("ssao", 1) == 1);
            SetBloom(PlayerPrefs.GetInt("bloom", 1) == 1);
            SetDepthOfField(PlayerPrefs.GetInt("depthOfField", 1) == 1);
            SetShadow(PlayerPrefs.GetInt("shadow", 1) == 1);
            SetFoliage(PlayerPrefs.GetInt("foliage", 1) == 1);

            // The default of -1 means no level was ever saved, in which case the engine's current
            // quality level is kept.
            int qualityLevel = PlayerPrefs.GetInt("qualityLevel", -1);
            if (qualityLevel >= 0)
            {
                QualitySettings.SetQualityLevel(qualityLevel);
            }
        }

        // Every volume setter that touches the listener rebuilds AudioListener.volume from all
        // current factors. Once effects and master are both loaded, the listener therefore
        // reflects both stored values whatever order they were read in.
        SetDialogueVolume(PlayerPrefs.GetFloat("dialogueVolume", 1));
        SetMusicVolume(PlayerPrefs.GetFloat("musicVolume", 1));
        SetVoiceVolume(PlayerPrefs.GetFloat("voiceVolume", 1));
        SetEffectsVolume(PlayerPrefs.GetFloat("effectsVolume", 1));
        SetMasterVolume(PlayerPrefs.GetFloat("masterVolume", 1));

        SetMouseSensitivity(PlayerPrefs.GetFloat("mouseSensitivity", 1));
        SetInvertMouseLook(PlayerPrefs.GetInt("invertMouseLook", 0) == 1);

        SetDisableGamepad(PlayerPrefs.GetInt("disableGamepad", 0) == 1);
        SetGamepadLookSensitivity(PlayerPrefs.GetFloat("gamepadLookSensitivity", 1));
        SetInvertGamepadLook(PlayerPrefs.GetInt("invertGamepadLook", 0) == 1);

        // Assigned directly instead of through SetDamageNumbers, so the key is read but not
        // written back. The FPS counter below is handled the same way.
        damageNumbers = PlayerPrefs.GetInt("DamageNumbers", 1) == 1;

        // Only the default differs by platform: the software cursor defaults on for the Windows
        // player and off elsewhere. A stored value wins on every platform.
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            SetSoftwareCursor(PlayerPrefs.GetInt("softwareCursor", 1) == 1);
        }
        else
        {
            SetSoftwareCursor(PlayerPrefs.GetInt("softwareCursor", 0) == 1);
        }

        fpsCounter = PlayerPrefs.GetInt("FPSCounter", 0) == 1;

        // A width of 0 means the static has not been filled since the program started. The refresh
        // rate comes from Screen.currentResolution, but width and height come from Screen.width
        // and Screen.height, because in windowed mode the former reports the desktop size.
        if (currentResolution.width == 0)
        {
            currentResolution = Screen.currentResolution;
            currentResolution.width = Screen.width;
            currentResolution.height = Screen.height;
        }

        // newFullScreen and selectedResolution are the pending values edited in the display
        // options. They are reset here to match the actual screen state.
        newFullScreen = Screen.fullScreen;

        selectedResolution = currentResolution;

        SetPauseInBG(PlayerPrefs.GetInt("PauseInBG", 1) == 1);
        SetDisableScreenshake(PlayerPrefs.GetInt("DisableScreenshake", 0) == 1);
    }

    /// <summary>
    /// Registers this component as the singleton before any other script's Start can ask for it,
    /// then loads preferences. Both steps are skipped in edit mode.
    /// </summary>
    private void Awake()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        _instance = this;

        CheckPreferences();
    }

    /// <summary>
    /// Loads preferences a second time, after every scene object's Awake has run, then caches which
    /// scene systems exist and measures how long the animation curves run.
    /// </summary>
    private void Start()
    {
        CheckPreferences();

        // The ternary turns the Unity object's existence test into a stored bool. These flags
        // decide whether the wave counter and incoming-wave GUI are driven at all.
        waveGUIEnabled = WaveGenerator.instance ? true : false;
        endlessWaveGUIEnabled = EndlessWaveGenerator.instance ? true : false;

        haveCampaignMap = CampaignMap.instance;
        haveShuttle = Shuttle.instance;
        haveShop = Shop.instance;

        if (havePlayer && CustomiseManager.instance)
        {
            CustomiseManager.instance.LoadCustomisation();
        }

        // The time of a curve's last key is its length. This requires infoButtonShrinkCurve to
        // have at least one key, otherwise indexing length - 1 throws.
        buttonHideTime = infoButtonShrinkCurve.keys[infoButtonShrinkCurve.length - 1].time;

        // The bar-to-icon length is the longer of its two curves. Example: the bar curve ends at
        // 0.4 and the icon curve at 0.6, giving 0.6. The icon-to-bar length is chosen the same way
        // below.
        bar2IconLength = bar2IconBarScale.keys[bar2IconBarScale.length - 1].time;
        var iconTime = bar2IconIconScale.keys[bar2IconIconScale.length - 1].time;
        if (iconTime > bar2IconLength)
        {
            bar2IconLength = iconTime;
        }

        icon2BarLength = icon2BarBarScale.keys[icon2BarBarScale.length - 1].time;
        iconTime = icon2BarIconScale.keys[icon2BarIconScale.length - 1].time;
        if (iconTime > icon2BarLength)
        {
            icon2BarLength = iconTime;
        }

        // The settings button's callbacks are cleared before Pause is added, so a Start in a later
        // scene doesn't subscribe Pause alongside a previous handler.
        NNSettingsButton.instance.ClearCallbacks();
        NNSettingsButton.instance.settingsAction += Pause;
    }

    /// <summary>
    /// Runs four jobs each frame: opening queued info buttons, handling pause and dismiss input,
    /// resetting the gamepad selection when another device is used, and refreshing the dashboard
    /// widgets.
    /// </summary>
    public void Update()
    {
        // Opens the oldest queued info button only when no zoom is open or closing, the queue is
        // not empty, more than 10 seconds have passed since the last zoom ended, and no dialogue
        // is playing. Example: a zoom ended at 30.0, so a button is opened on the first such frame
        // after Time.time passes 40.0.
        if (!infoZoomActive && !infoZoomClosing && infoButtons.Count > 0 && Time.time - lastZoomFinished > 10)
        {
            if (!DialogueManager.instance.playing)
            {
                var info = infoButtons[0];
                // The entry leaves the queue even when it is then skipped, so destroyed or
                // already-activated buttons drain away instead of blocking the queue.
                infoButtons.RemoveAt(0);
                if (info != null && info.transform && !info.activated)
                {
                    PressInfoButton(info);
                }
            }
        }

        // Keyboard and gamepad shortcuts are not read at all under touch input.
        if (XInput.inputType != XInput.InputType.TOUCH && enabled)
        {
            var pausePressed = XInput.GetKeyDown(KeyCode.Escape) || XInput.GetButtonDown("Pause");
            // The X key, and on a gamepad the Menu Close button, act as a second way to dismiss a
            // full-screen overlay. The branches below ignore that input for the first 0.25 s of
            // real time after the overlay appears, while Escape is never delayed.
            var screenshot = XInput.GetKeyDown(KeyCode.X);
            if (XInput.inputType == XInput.InputType.GAMEPAD)
            {
                screenshot = screenshot || XInput.GetButtonDown("Menu Close");
            }

            // Only one branch acts per frame, in priority order: the blueprint overlay, the open
            // pause menu, an open info zoom, and finally opening the pause menu. This way the
            // press that closes an overlay does not also pause the game.
            if (ResearchBlueprintUnlockListener.instance && ResearchBlueprintUnlockListener.instance.showBlueprintFullScreen)
            {
                if (pausePressed || (screenshot && Time.realtimeSinceStartup - ResearchBlueprintUnlockListener.instance.blueprintFullScreenStartTime > 0.25f))
                {
                    ResearchBlueprintUnlockListener.instance.HideBlueprint();
                }
            }
            else if (paused && pausePressed)
            {
                // Escape closes one layer at a time: credits, then help, then whatever
                // hideMenuCallback closes, and finally the pause menu itself.
                if (showCredits)
                {
                    HideCredits();
                }
                else if (showHelp)
                {
                    showHelp = false;
                }
                else if (hideMenuCallback != null)
                {
                    hideMenuCallback();
                }
                else
                {
                    UnPause();
                }
            }
            else if (infoZoomActive)
            {
                if (pausePressed || (screenshot && Time.realtimeSinceStartup - infoZoomStart > 0.25f))
                {
                    CloseZoom();
                }
            }
            else if (!paused && enabled)
            {
                if (XInput.GetKeyDown(KeyCode.Pause) || pausePressed)
                {
                    Pause();
                }
            }

            // F11 only leaves fullscreen and never enters it. SetWindowed keeps the confirmed
            // resolution's size.
            if (XInput.GetKeyDown(KeyCode.F11) && Screen.fullScreen)
            {
                instance.SetWindowed();
            }
        }

        if (XInput.inputType == XInput.InputType.GAMEPAD)
        {
            if (paused)
            {
                // While paused on a gamepad, Menu Close closes one layer per press in this order:
                // credits, display, control, help and sound options, then the callback, then the
                // menu. Every press also returns the selection to the first item.
                XInput.GamepadMenuCheck();

                if (XInput.GetButtonDown("Menu Close"))
                {
                    XGUI.selectIndex = 0;
                    XGUI.menuSelect = false;
                    if (showCredits)
                    {
                        HideCredits();
                    }
                    else if (showDisplayOptions)
                    {
                        showDisplayOptions = false;
                    }
                    else if (showControlOptions)
                    {
                        showControlOptions = false;
                    }
                    else if (showHelp)
                    {
                        showHelp = false;
                    }
                    else if (showSoundOptions)
                    {
                        showSoundOptions = false;
                    }
                    else if (hideMenuCallback != null)
                    {
                        hideMenuCallback();
                    }
                    else
                    {
                        UnPause();
                    }
                }
            }
        }
        else
        {
            // With a mouse or touch input, selectIndex -1 means no menu item is highlighted for
            // gamepad navigation.
            XGUI.menuSelect = false;
            XGUI.selectIndex = -1;
        }

        lastSort -= Time.deltaTime;
        if (lastSort < 0)
        {
            Stats.SortStatsByHealth();
            lastSort = 1;
        }

        // The dashboard and wave counter are only refreshed while the level reports it is in
        // progress.
        if (Level.instance.InProgress())
        {
            UpdateHealthGUI();
            UpdateWaveGUI();
        }
    }

    /// <summary>
    /// Fills the four dashboard slots. Slot 0 is always the local player, named "YOU" when their
    /// name is empty. Slots 1 to 3 are first blanked and then filled in Player.players order with
    /// everyone else. Example with one remote player: slot 1 is filled and slots 2 and 3 stay black
    /// and empty.
    /// </summary>
    public void UpdatePlayers()
    {
        NNHealthDashboard.instance.SetupSpider(0, Player.me.skinColour, Player.me.playerName != string.Empty ? Player.me.playerName : "YOU", true);

        for (int i = 1; i < 4; i++)
        {
            NNHealthDashboard.instance.SetupSpider(i, Color.black, string.Empty, false);
        }

        int count = 1;
        for (int i = 0; i < Player.players.Count; i++)
        {
            if (Player.players[i] != Player.me)
            {
                Player p = Player.players[i];
                NNHealthDashboard.instance.SetupSpider(count++, p.skinColour, p.playerName, true);
            }
        }
    }

    /// <summary>
    /// Returns at once in levels without a shuttle. Otherwise, while HideObjectGUI is false, it
    /// sends health fractions (health / maxHealth) for the shuttle and each spider, plus the score
    /// truncated to an int. The player slots are set up once, on the first visible frame, via
    /// healthSetup.
    /// </summary>
    public void UpdateHealthGUI()
    {
        if (!haveShuttle || !Shuttle.instance)
        {
            return;
        }

        if (!HideObjectGUI())
        {
            NNHealthDashboard.instance.ShuttleHealth(Shuttle.instance.stats.health / Shuttle.instance.stats.maxHealth);

            if (!healthSetup)
            {
                healthSetup = true;
                UpdatePlayers();
            }

            NNHealthDashboard.instance.SpiderHealth(0, Player.me.health / Player.me.maxHealth);

            // Remote players get slot numbers in the same order as in UpdatePlayers, so each
            // health value lands in the slot that shows that player's name.
            int count = 1;
            for (int i = 0; i < Player.players.Count; i++)
            {
                var p = Player.players[i];
                if (p != Player.me)
                {
                    NNHealthDashboard.instance.SpiderHealth(count++, p.health / p.maxHealth);
                }
            }

            NNHealthDashboard.instance.SetScore((int)Level.instance.score);
        }
    }

    /// <summary>
    /// Set once UpdatePlayers has filled the dashboard for this manager, so names and colours are
    /// not pushed again every frame.
    /// </summary>
    private bool healthSetup;

    /// <summary>
    /// Called every frame while the level is in progress. Unless the GUI is hidden, the wave
    /// counter is missing or the level is already won, it starts a coroutine that updates the
    /// counter at the end of the frame.
    /// </summary>
    private void UpdateWaveGUI()
    {
        if (hideGUI)
        {
            return;
        }

        if (!NNWaveCounter.instance)
        {
            return;
        }

        if (Level.instance.victoryAchieved)
        {
            return;
        }

        StartCoroutine(DoUpdateWaveGUI());
    }

    IEnumerator DoUpdateWaveGUI()
    {
        // Waiting for the end of the frame means the enemy count and wave number are read after
        // every Update of this frame has run.
        yield return new WaitForEndOfFrame();

        var enemies = Level.instance.GetWaveEnemyCount();
        // Endless mode wins when both generators are present. The counter's Setup runs once per
        // manager, via waveUISetup, with the maximum from whichever mode reaches it first. Before
        // wave 1, the counter is shown as wave 0 with 0 monsters.
        if (endlessWaveGUIEnabled && EndlessWaveGenerator.instance && EndlessWaveGenerator.instance.initialised)
        {
            var wave = EndlessWaveGenerator.instance.GetWaveNumber();
            var max = EndlessWaveGenerator.instance.waveLimit;
            if (!waveUISetup)
            {
                waveUISetup = true;
                NNWaveCounter.instance.Setup(max);
            }

            if (wave > 0)
            {
                NNWaveCounter.instance.UpdateWaveAndMonster(wave, enemies);
            }
            else
            {
                NNWaveCounter.instance.UpdateWaveAndMonster(0, 0);
            }
        }
        else if (waveGUIEnabled && WaveGenerator.instance && WaveGenerator.instance.IsSpawning())
        {
            // Both values are shifted down by one from the generator's own numbering. Example: 6
            // entries in waves and level 5 give maxWaves 5 and wave 4. Once the klaxons have
            // played, 4 >= 5 - 1, so the last-wave notice is shown.
            int maxWaves = WaveGenerator.instance.waves.Count - 1;
            var wave = WaveGenerator.instance.level - 1;
            if (WaveGenerator.instance.klaxonsPlayed && wave >= maxWaves - 1)
            {
                NNWaveCounter.instance.ShowLastWave();
            }

            if (!waveUISetup)
            {
                waveUISetup = true;
                NNWaveCounter.instance.Setup(maxWaves);
            }

            if (wave > 0)
            {
                NNWaveCounter.instance.UpdateWaveAndMonster(wave, enemies);
            }
            else
            {
                NNWaveCounter.instance.UpdateWaveAndMonster(0, 0);
            }
        }
        else
        {
            // Neither generator is active, so the counter is hidden immediately.
            NNWaveCounter.instance.HideNow();
        }
    }

    #endregion
    #region GUI OLD

    public Texture2D guiBackgroundTopLeft, guiBackgroundTopRight, guiBackgroundTopRepeat;

    /// <summary>
    /// Colours and timing used by health bars. DrawBossHealthBar reads the health-bar colours
    /// through the instance property, and the other fields are public settings for code that draws
    /// through this manager.
    /// </summary>
    public float damageFlashTime = .2f;

    public Color healthGoodColour = Color.green;
    public Color healthMediumColour = Color.yellow;
    public Color healthBadColour = Color.red;

    public Color healthFlashDamageColour = Color.red;
    public Color healthFlashHealColour = Color.white;

    public Color enemyHealthBarColour = Color.red;
    public Color friendlyHealthBarColour = Color.green;

    public Color enemyHealthBarDamageColour = Color.white;
    public Color friendlyHealthBarDamageColour = Color.white;

    public Color enemyHealthBarHealColour = Color.green;
    public Color friendlyHealthBarHealColour = Color.cyan;

    public Color blissHealthBarColour = Color.cyan;
    public Color blissHealthBarHealColour = Color.white;

    public Color scoreLabelColour = Color.white;
    public Color goldLabelColour = Color.white;
    public Color textShadowColour = Color.black;

    /// <summary>
    /// Immediate-mode entry point, run for each GUI event. The pause or reset overlay takes over
    /// completely. The HUD is only drawn once the level has started and while the shuttle is not
    /// moving, and the move hint replaces the rest of the HUD while it is shown.
    /// </summary>
    private void OnGUI()
    {
        GUI.depth = 2;
        GUI.skin = ObjectManager.instance.skin;
        GUI.color = Color.white;

        if (paused || resettingData)
        {
            DrawMenu(UnPause);
            return;
        }

        if (hideGUI)
        {
            return;
        }

        if (Level.instance.Started() && !(haveShuttle && Shuttle.instance.moving))
        {
            if (showMoveHint)
            {
                DrawMoveHint();
            }
            else
            {
                if (!hideIncidentalGUI)
                {
                    if (!hideHealthBars)
                    {
                        Interaction.instance.InteractionGUI();

                        // Reset before the health-bar pass, so DrawBossHealthBar stacks this
                        // frame's boss bars from the top position again.
                        bossHealthBarOffset = 0;
                        // Active stats are drawn twice. The first pass, before the panels, also
                        // runs each object's always-on GUI. The second pass, called with true,
                        // runs after the bottom panel, radar and messages.
                        foreach (Stats s in Stats.allStats)
                        {
                            if (s && s.gameObject && s.gameObject.activeInHierarchy)
                            {
                                s.DrawHealthBar();
                                s.AlwaysGUIStuff();
                            }
                        }
                    }

                    GUI.color = Color.white;

                    if (haveShop && Shop.instance)
                    {
                        DrawBottomPanelBackground();
                        DrawGold();
                        DrawResources();
                        Shop.instance.DrawShortcuts();
                    }

                    DrawRadar();

                    DrawCountdown();
                    DrawHelpMessage();
                    DrawWaveInterface();

                    if (!hideHealthBars)
                    {
                        foreach (Stats s in Stats.allStats)
                        {
                            if (s && s.gameObject && s.gameObject.activeInHierarchy)
                            {
                                s.DrawHealthBar(true);
                            }
                        }
                    }
                }

                // The zoom panel is drawn even when incidental HUD is hidden, because the zoom is
                // the reason that HUD is hidden.
                if (infoZoomActive)
                {
                    DrawZoomInfo();
                }
            }
        }
    }

    internal bool paused;
    internal bool muted;
    internal bool shopping;

    public Rect menuRect;
    private Renderer blackout;

    /// <summary>
    /// Blur state saved by the first Pause call and restored by UnPause.
    /// </summary>
    private bool lastBlur;

    /// <summary>
    /// Only the first call while unpaused saves the blur state. A repeated Pause therefore can't
    /// save the forced-on blur as the value to restore. Network time scale and the music, dialogue,
    /// event and level systems are told to pause on every call.
    /// </summary>
    private void Pause()
    {
        if (!paused)
        {
            paused = true;
            lastBlur = SetCameraFX.blurEffect;
            SetCameraFX.SetBlur(true);
        }
        NetworkManager.timeScale = 0;
        Muzak.instance.OnPause();
        DialogueManager.instance.Pause();

        GameEventManager.instance.OnPause();
        Level.instance.OnPause();
    }

    /// <summary>
    /// When hideMenuCallback is set, the callback runs and the paused flag, time scale and blur are
    /// left as they are. Music, dialogue and events are still told to resume in both cases. A full
    /// unpause also clears the pending double-confirm exit and flushes PlayerPrefs to disk.
    /// </summary>
    public void UnPause()
    {
        if (hideMenuCallback != null)
        {
            hideMenuCallback();
        }
        else
        {
            SetCameraFX.SetBlur(lastBlur);
            NetworkManager.timeScale = 1;
            endingGame = false;
            paused = false;

            Level.instance.OnUnPause();
            PlayerPrefs.Save();
        }

        Muzak.instance.OnUnPause();
        DialogueManager.instance.UnPause();

        GameEventManager.instance.OnUnPause();
    }

    /// <summary>
    /// With no manager in the scene, the global factor alone sets the listener volume. Example with
    /// a manager: mod 0.5, master 0.8 and the other factors at 1 give 0.4.
    /// </summary>
    public static void SetGlobalMuteModifier(float mod)
    {
        globalMuteModifier = mod;
        if (instance)
        {
            AudioListener.volume = globalMuteModifier * instance.masterVolume * instance.effectsVolume * instance.effectsVolumeModifier * instance.duckingFromDialogue;
        }
        else
        {
            AudioListener.volume = globalMuteModifier;
        }
    }

    /// <summary>
    /// Ducks everything except dialogue by the sound manager's factor, but only when dialogue is
    /// audible at all. Music and dialogue volumes are not part of this product.
    /// </summary>
    public void MuteNonDialogue()
    {
        if (dialogueVolume > 0)
        {
            duckingFromDialogue = SoundManager.instance.dialogueDucking;
            AudioListener.volume = globalMuteModifier * masterVolume * effectsVolume * effectsVolumeModifier * duckingFromDialogue;
        }
    }

    /// <summary>
    /// Puts the ducking factor back to 1 and rebuilds the listener volume from the remaining
    /// factors.
    /// </summary>
    public void UnMuteNonDialogue()
    {
        duckingFromDialogue = 1;
        AudioListener.volume = globalMuteModifier * masterVolume * effectsVolume * effectsVolumeModifier * duckingFromDialogue;
    }

    /// <summary>
    /// Dialogue level for the code that plays it. The effects factors and ducking are left out.
    /// Example: master 0.5, dialogue 0.8 and global 1 give 0.4.
    /// </summary>
    public float GetDialogueVolume()
    {
        return masterVolume * dialogueVolume * globalMuteModifier;
    }

    /// <summary>
    /// Each Set* preference method stores its value in its field and in PlayerPrefs straight away.
    /// Disk writes happen when PlayerPrefs.Save runs, for example in UnPause.
    /// </summary>
    public void SetMasterVolume(float f)
    {
        masterVolume = f;
        AudioListener.volume = f * effectsVolume * effectsVolumeModifier * duckingFromDialogue * globalMuteModifier;
        PlayerPrefs.SetFloat("masterVolume", f);
    }

    public void SetMouseSensitivity(float f)
    {
        mouseSensitivity = f;
        PlayerPrefs.SetFloat("mouseSensitivity", f);
    }

    public void SetInvertMouseLook(bool b)
    {
        invertMouseLook = b;
        PlayerPrefs.SetInt("invertMouseLook", b ? 1 : 0);
    }

    public void SetDisableGamepad(bool b)
    {
        XInput.disableGamepad = b;
        PlayerPrefs.SetInt("disableGamepad", b ? 1 : 0);
    }

    public void SetGamepadLookSensitivity(float f)
    {
        gamepadLookSensitivity = f;
        PlayerPrefs.SetFloat("gamepadLookSensitivity", f);
    }

    public void SetInvertGamepadLook(bool b)
    {
        invertGamepadLook = b;
        PlayerPrefs.SetInt("invertGamepadLook", b ? 1 : 0);
    }

    public void SetDialogueVolume(float f)
    {
        dialogueVolume = f;
        PlayerPrefs.SetFloat("dialogueVolume", f);
    }

    /// <summary>
    /// Music and voice volumes are only stored; whatever plays that audio reads the fields.
    /// </summary>
    public void SetMusicVolume(float f)
    {
        musicVolume = f;
        PlayerPrefs.SetFloat("musicVolume", f);
    }

    public void SetVoiceVolume(float f)
    {
        voiceVolume = f;
        PlayerPrefs.SetFloat("voiceVolume", f);
    }

    /// <summary>
    /// A runtime factor that is never saved. It rebuilds the listener volume like the saved volume
    /// setters do.
    /// </summary>
    public void SetEffectsVolumeModifier(float f)
    {
        effectsVolumeModifier = f;
        AudioListener.volume = masterVolume * effectsVolume * effectsVolumeModifier * duckingFromDialogue * globalMuteModifier;
    }

    public void SetEffectsVolume(float f)
    {
        effectsVolume = f;
        AudioListener.volume = masterVolume * effectsVolume * effectsVolumeModifier * duckingFromDialogue * globalMuteModifier;
        PlayerPrefs.SetFloat("effectsVolume", f);
    }

    internal bool damageNumbers = true;

    public void SetDamageNumbers(bool on)
    {
        damageNumbers = on;
        PlayerPrefs.SetInt("DamageNumbers", on ? 1 : 0);
    }

    internal bool fpsCounter;

    public void SetFPSCounter(bool on)
    {
        fpsCounter = on;
        PlayerPrefs.SetInt("FPSCounter", on ? 1 : 0);
    }

    /// <summary>
    /// 1 syncs to every vertical blank and 0 turns syncing off.
    /// </summary>
    public void SetVsync(bool on)
    {
        QualitySettings.vSyncCount = on ? 1 : 0;
        PlayerPrefs.SetInt("vsync", on ? 1 : 0);
    }

    internal bool automaticQuality = true;

    internal bool ssao = true;
    internal bool depthOfField = true;
    internal bool bloom = true;
    internal bool shadow = true;
    internal bool enableFoliage = true;

    /// <summary>
    /// setup is true only while CheckPreferences is loading. When automatic quality is switched off
    /// from the menu, the current quality level is saved so the next start restores it. Switching
    /// it on asks the performance manager to re-evaluate and sets foliage on without calling
    /// UpdateFoliage or saving the foliage key.
    /// </summary>
    public void SetAutomaticQuality(bool on, bool setup)
    {
        automaticQuality = on;
        PlayerPrefs.SetInt("automaticQuality", on ? 1 : 0);

        if (!on && !setup)
        {
            SetQualityLevel(QualitySettings.GetQualityLevel());
        }

        if (on)
        {
            var man = PerformanceManager.instance;
            man.CheckAutoQuality();
        }

        if (on)
        {
            enableFoliage = true;
        }
    }

    /// <summary>
    /// Each effect toggle records its state, passes it to the performance manager and saves it.
    /// </summary>
    public void SetSSAO(bool on)
    {
        ssao = on;
        var pm = PerformanceManager.instance;
        pm.SetSSAO(on);

        PlayerPrefs.SetInt("ssao", on ? 1 : 0);
    }

    public void SetDepthOfField(bool on)
    {
        depthOfField = on;
        var pm = PerformanceManager.instance;
        pm.SetDepthOfField(on);

        PlayerPrefs.SetInt("depthOfField", on ? 1 : 0);
    }

    public void SetBloom(bool on)
    {
        bloom = on;
        var pm = PerformanceManager.instance;
        pm.SetBloom(on);

        PlayerPrefs.SetInt("bloom", on ? 1 : 0);
    }

    public void SetShadow(bool on)
    {
        shadow = on;
        var pm = PerformanceManager.instance;
        pm.SetShadow(on);

        PlayerPrefs.SetInt("shadow", on ? 1 : 0);
    }

    /// <summary>
    /// The foliage system is only rebuilt when the value actually changes. A repeated call with the
    /// same value just re-saves the key.
    /// </summary>
    public void SetFoliage(bool on)
    {
        var update = on != enableFoliage;
        enableFoliage = on;
        PlayerPrefs.SetInt("foliage", on ? 1 : 0);
        if (update)
        {
            BlissManager.instance.UpdateFoliage();
        }
    }

    /// <summary>
    /// Only saves the level. It is applied by CheckPreferences at the next load, or directly
    /// through QualitySettings by the quality button.
    /// </summary>
    public void SetQualityLevel(int level)
    {
        PlayerPrefs.SetInt("qualityLevel", level);
    }

    public void SetSoftwareCursor(bool t)
    {
        softwareCursor = t;
        CustomCursor.instance.SoftwareCursor(t);
        PlayerPrefs.SetInt("softwareCursor", t ? 1 : 0);
    }

    /// <summary>
    /// True whenever world-object GUI should not be drawn: paused, GUI hidden, campaign map open,
    /// shuttle moving, or level ended.
    /// </summary>
    public bool HideObjectGUI()
    {
        return paused || hideGUI || (haveCampaignMap && CampaignMap.instance.enabled) || (haveShuttle && Shuttle.instance.moving) || Level.instance.Ended();
    }

    public void PressInfoButton(InfoButton but)
    {
        PressInfoButton(but, false);
    }

    /// <summary>
    /// Starts a camera zoom onto an info button. It does nothing while dialogue plays or the level
    /// has ended. force only bypasses the check for a zoom that is already open or closing. click
    /// tells a press on the button apart from an automatic open, and allowInteraction keeps the HUD
    /// visible during the zoom.
    /// </summary>
    public void PressInfoButton(InfoButton but, bool click, bool allowInteraction = false, bool force = false)
    {
        if (DialogueManager.instance.playing)
        {
            return;
        }

        if (!Level.instance || Level.instance.Ended())
        {
            return;
        }

        if (!force && (infoZoomActive || infoZoomClosing))
        {
            return;
        }

        if (Camera.main)
        {
            DepthOfFieldScatter dofs = Camera.main.GetComponent<DepthOfFieldScatter>();
            if (dofs)
            {
                // Depth of field is pointed at the button while it is open. CloseZoom points it
                // back at the player.
                dofs.focalTransform = but.transform;
            }
        }

        // Removing the button from the queue stops Update from opening it again later.
        infoButtons.Remove(but);
        zoomButton = but;

        if (zoomButton.slowTime)
        {
            TimeManager.instance.Slow();
        }

        // The back button is hidden during the zoom, and CloseZoomFinish brings it back only when
        // it was visible here.
        backButtonWasShowing = NNBack.instance.visible;
        if (backButtonWasShowing)
        {
            NNBack.instance.HideNow();
        }

        DialogueManager.instance.Pause();

        infoZoomActive = true;
        infoZoomClosing = false;
        // A click delays the zoom start by the button's shrink time. The negative interpolation
        // factor in the meantime is clamped by Lerp, so the camera stays put until the shrink
        // finishes.
        infoZoomStart = Time.realtimeSinceStartup + (click ? buttonHideTime : 0);
        infoZoomCameraStart = Camera.main.transform.position;
        infoZoomCameraStartRotation = Camera.main.transform.rotation;
        infoZoomCameraTargetRotation = MouseOrbitAndZoomCamera.instance.startRotation;
        infoZoomAllowInteraction = allowInteraction;

        if (but.useRotation)
        {
            infoZoomCameraTargetRotation = Quaternion.LookRotation(-but.transform.forward);
        }

        // The camera target sits zoomDistance units behind the button point along the chosen view
        // direction. Example: identity rotation (forward 0,0,1), button at (10,0,0), offset
        // (0,1,0) and distance 5 give (10,1,-5).
        infoZoomPos = but.transform.position + but.offset - (but.zoomDistance * (infoZoomCameraTargetRotation * Vector3.forward));

        // The orbit camera is switched off so DrawZoomInfo can drive the main camera's transform.
        // CloseZoomFinish turns it back on.
        MouseOrbitAndZoomCamera.instance.enabled = false;

        if (click)
        {
            but.Clear();
        }
        else
        {
            // For an automatic open, the activation time is set back by the shrink length, so the
            // button counts as already shrunk.
            but.activated = true;
            but.activatedTime = Time.realtimeSinceStartup - buttonHideTime;
        }
    }

    /// <summary>
    /// Runs from OnGUI while a zoom is active, and animates the camera as well as drawing. Both
    /// directions take infoZoomTime seconds of real time. A negative zoomDistance means the camera
    /// does not move: opening shows the panel at once and closing finishes at once.
    /// </summary>
    private void DrawZoomInfo()
    {
        if (!Camera.main)
        {
            return;
        }

        GUI.color = Color.white;

        if (infoZoomClosing)
        {
            if (zoomButton.zoomDistance >= 0)
            {
                if (Time.realtimeSinceStartup - infoZoomCloseTime > infoZoomTime)
                {
                    CloseZoomFinish();
                }
                else
                {
                    // The return position is worked out again every frame from the orbit camera's
                    // target for the saved rotation, so the camera lands where the orbit camera
                    // will take over.
                    infoZoomCameraStart = MouseOrbitAndZoomCamera.instance.GetTargetPosition(infoZoomCameraStartRotation);
                    var f = (Time.realtimeSinceStartup - infoZoomCloseTime) / infoZoomTime;
                    Camera.main.transform.position = Vector3.Lerp(infoZoomPos, infoZoomCameraStart, f);
                    Camera.main.transform.rotation = Quaternion.Lerp(infoZoomCameraTargetRotation, infoZoomCameraStartRotation, f);
                }
            }
            else
            {
                CloseZoomFinish();
            }
        }
        else
        {
            infoZoomTransition = false;
            if (zoomButton.zoomDistance < 0)
            {
                infoZoomStart = 0;
            }
            else
            {
                // The zoom position is recomputed each frame, so a moving button is followed while
                // its transform still exists.
                if (zoomButton.transform)
                {
                    infoZoomPos = zoomButton.transform.position + zoomButton.offset - (zoomButton.zoomDistance * (infoZoomCameraTargetRotation * Vector3.forward));
                }

                // Example: with infoZoomTime 0.3, 0.15 s after the start f is 0.5 and the camera
                // is halfway. Lerp clamps values above 1, so the camera holds at the target
                // afterwards.
                var f = (Time.realtimeSinceStartup - infoZoomStart) / infoZoomTime;

                Camera.main.transform.position = Vector3.Lerp(infoZoomCameraStart, infoZoomPos, f);
                Camera.main.transform.rotation = Quaternion.Lerp(infoZoomCameraStartRotation, infoZoomCameraTargetRotation, f);

                if (f < 1)
                {
                    infoZoomTransition = true;
                }
            }

            // The text panel and close control only appear once the zoom-in has finished.
            if (Time.realtimeSinceStartup - infoZoomStart > infoZoomTime)
            {
                GUI.color = Color.white;
                var closeButPos = new Rect();
                // On a gamepad the configured close rect is relative to the bottom centre of the
                // screen: x is moved by half the screen minus half its width, and y by the full
                // screen height.
                if (XInput.inputType == XInput.InputType.GAMEPAD)
                {
                    closeButPos = XGUI.GScale(infoZoomCloseRectGamepad);
                    closeButPos.x += Screen.width / 2f - closeButPos.width / 2f;
                    closeButPos.y += Screen.height;
                }
                if (zoomButton.picture == null)
                {
                    Rect zoomInfoPosition = XGUI.GScale(zoomInfoBox);

                    if (XInput.inputType != XInput.InputType.GAMEPAD)
                    {
                        closeButPos = XGUI.GScale(infoZoomCloseRect);
                    }

                    if (zoomButton.description != null)
                    {
                        // The bubble is centred horizontally and sized to the wrapped text. Its
                        // bottom is placed one tail height above the screen's middle, which is
                        // where the camera has centred the target.
                        zoomInfoPosition.x = Screen.width / 2 - zoomInfoPosition.width / 2;

                        GUIContent desc = new GUIContent(zoomButton.description);
                        GUIStyle zoomInfo = GUI.skin.GetStyle("zoom info text");
                        zoomInfoPosition.height = zoomInfo.CalcHeight(desc, zoomInfoPosition.width);

                        zoomInfoPosition.y = Screen.height / 2 - zoomInfoPosition.height - zoomInfoTailRect.height * XGUI.gscale;

                        GUI.Label(zoomInfoPosition, desc, zoomInfo);

                        // Vertical offset of the tail from the bubble's top: the bubble's height
                        // corrected by the style's bottom and top borders, less 4 pixels.
                        float h = zoomInfoPosition.height - zoomInfo.border.bottom + zoomInfo.border.top - 4;

                        Rect tailPos = XGUI.GScale(zoomInfoTailRect);
                        tailPos.x = zoomInfoPosition.x + (zoomInfoPosition.width / 2f) - tailPos.width / 2 + zoomInfoTailRect.x;
                        tailPos.y = zoomInfoPosition.y + h + zoomInfoTailRect.y;
                        GUI.DrawTexture(tailPos, zoomInfoBoxTail);
                    }
                    else if (zoomButton.closeTransform)
                    {
                        // Screen points have their origin at the bottom left and GUI rects at the
                        // top left, so y is flipped against the screen height.
                        Vector3 scrPos = Camera.main.WorldToScreenPoint(zoomButton.closeTransform.position);
                        zoomInfoPosition.x = scrPos.x;
                        zoomInfoPosition.y = Screen.height - scrPos.y;
                    }
                    else
                    {
                        zoomInfoPosition.x = closeButPos.width / 2f;
                        zoomInfoPosition.y = closeButPos.height / 2f;
                    }

                    // With a mouse or touch, the close button's configured rect is taken as an
                    // offset from the bubble's (or anchor's) top-left corner.
                    if (XInput.inputType != XInput.InputType.GAMEPAD)
                    {
                        closeButPos.x += zoomInfoPosition.x;
                        closeButPos.y += zoomInfoPosition.y;
                    }
                }
                else
                {
                    // The full-screen effect is enabled once per zoom, with this component as its
                    // owner. infoBlurred records that it has to be disabled when the zoom ends.
                    if (!infoBlurred)
                    {
                        infoBlurred = true;

                        NNFG.instance.Enable(this);
                    }

                    Rect picRect = XGUI.GScale(zoomPictureBox, true);

                    // The picture is never drawn wider than its own pixel width, and height
                    // follows its aspect ratio. Example: a 600x300 picture in an 800-wide box
                    // becomes 600x300, centred on screen.
                    if (picRect.width > zoomButton.picture.width)
                    {
                        picRect.width = zoomButton.picture.width;
                    }

                    picRect.height = picRect.width * zoomButton.picture.height / zoomButton.picture.width;
                    picRect.y = Screen.height / 2f - picRect.height / 2f;
                    picRect.x = Screen.width / 2f - picRect.width / 2f;
                    GUI.DrawTexture(picRect, zoomButton.picture);

                    if (XInput.inputType != XInput.InputType.GAMEPAD)
                    {
                        closeButPos = XGUI.GScale(infoZoomPicCloseRect);
                        closeButPos.x = picRect.x;
                        closeButPos.y = picRect.y;
                    }
                }

                // On a gamepad a square icon 64 scaled units wide is drawn and its click result is
                // ignored, with the prompt text to its right. Closing happens through Update's
                // dismiss input instead.
                if (XInput.inputType == XInput.InputType.GAMEPAD)
                {
                    Rect buttonPos = closeButPos;
                    buttonPos.height = buttonPos.width = XGUI.gscale * 64;

                    closeButPos.x += buttonPos.width;
                    closeButPos.y -= closeButPos.height / 2;
                    buttonPos.y -= buttonPos.height;
                    XGUI.Button(
                        buttonPos,
                        string.Empty,
                        GUI.skin.GetStyle("zoom close button gamepad"));
                    GUI.Label(closeButPos, Localization.Localize(", to close"));
                }
                else if (XGUI.Button(
                    closeButPos,
                    string.Empty,
                    GUI.skin.GetStyle("zoom close button")))
                {
                    CloseZoom();
                }
            }
        }
    }

    /// <summary>
    /// Resets the zoom state and the screen effect without moving the camera, re-enabling the orbit
    /// camera, restoring the back button or recording lastZoomFinished. Dialogue and time speed go
    /// back to normal.
    /// </summary>
    public void ClearZoomForLevelLoad()
    {
        if (infoBlurred)
        {
            SetCameraFX.blurEffect = false;
            NNFG.instance.Disable(this);
            infoBlurred = false;
        }

        infoZoomActive = false;
        infoZoomClosing = false;
        infoZoomTransition = false;

        DialogueManager.instance.UnPause();
        TimeManager.instance.FullSpeed();
    }

    /// <summary>
    /// Last step of a zoom, reached from DrawZoomInfo. The camera is snapped to its saved start
    /// pose, so no interpolation remainder is left. The orbit camera is given control back, and the
    /// finish time is recorded for the 10-second gap between automatic opens.
    /// </summary>
    public void CloseZoomFinish()
    {
        if (infoBlurred)
        {
            SetCameraFX.blurEffect = false;
            NNFG.instance.Disable(this);
            infoBlurred = false;
        }

        MouseOrbitAndZoomCamera.instance.lerping = false;
        MouseOrbitAndZoomCamera.instance.enabled = true;
        Camera.main.transform.position = infoZoomCameraStart;
        Camera.main.transform.rotation = infoZoomCameraStartRotation;
        infoZoomActive = false;
        infoZoomClosing = false;
        infoZoomTransition = false;

        lastZoomFinished = Time.time;
        DialogueManager.instance.UnPause();
        TimeManager.instance.FullSpeed();

        if (backButtonWasShowing)
        {
            NNBack.instance.Show();
        }
    }

    /// <summary>
    /// Only begins the zoom-out; DrawZoomInfo finishes it after infoZoomTime. With no zoom button,
    /// the flags are cleared at once instead. A picture's blur is removed at the start rather than
    /// the end, and depth of field is pointed back at the player.
    /// </summary>
    public void CloseZoom(bool click = true)
    {
        if (zoomButton == null)
        {
            infoZoomActive = false;
            infoZoomClosing = false;
            infoZoomTransition = false;

            lastZoomFinished = Time.time;
            return;
        }

        if (click)
        {
            ClickSound();
        }

        if (zoomButton.picture)
        {
            SetCameraFX.blurEffect = false;
            NNFG.instance.Disable(this);
            infoBlurred = false;
        }

        DepthOfFieldScatter dofs = Camera.main.GetComponent<DepthOfFieldScatter>();
        if (dofs)
        {
            dofs.focalTransform = Player.me.transform;
        }

        infoZoomCloseTime = Time.realtimeSinceStartup;
        infoZoomClosing = true;
    }
    #endregion
    #region pause menu

    /// <summary>
    /// Menu layout rects are in unscaled units. Each draw method scales them with XGUI.GScale and
    /// offsets them by the scaled menuRect position.
    /// </summary>
    public Rect menuSliderRect;
    public Rect menuToggleRect;
    public Rect menuButtonRect;
    public Rect menuLabelRect;
    public Rect menuListItemRect;

    public Texture2D pauseBlackOutTex;
    /// <summary>
    /// True while "lose all progress?" is waiting for yes or no. Resume, credits, quit and no all
    /// clear it.
    /// </summary>
    private bool resetData;

    internal bool showHelp;
    private int helpSection;
    public Texture2D[] helpScreens;
    public Texture2D[] helpScreensIOS;
    public Texture2D prevHelpButton;
    public Texture2D nextHelpButton;

    /// <summary>
    /// Shows one help screen fitted into 90% of the screen with its aspect kept; smaller images are
    /// scaled up. Example: a 1000x1000 image on 1280x720 fits into 1152x648; scaleY 1.543 beats
    /// scaleX 0.868, so the result is 648x648, centred.
    /// </summary>
    public void DrawHelp()
    {
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), pauseBlackOutTex);
        Texture2D[] useScreens;
        // Touch input uses the second screen set. helpSection must be a valid index into whichever
        // array is chosen.
        if (XInput.inputType == XInput.InputType.TOUCH)
        {
            useScreens = helpScreensIOS;
        }
        else
        {
            useScreens = helpScreens;
        }

        float width = useScreens[helpSection].width;
        float height = useScreens[helpSection].height;

        float maxWidth = Screen.width * .9f;
        float maxHeight = Screen.height * .9f;
        float scaleX = width / maxWidth;
        float scaleY = height / maxHeight;

        if (scaleY > scaleX)
        {
            scaleX /= scaleY;
            scaleY = 1;
        }
        else
        {
            scaleY /= scaleX;
            scaleX = 1f;
        }

        width = scaleX * maxWidth;
        height = scaleY * maxHeight;
        float x = (Screen.width - width) / 2;
        float y = (Screen.height - height) / 2;

        Rect dixRect = new Rect(x, y, width, height);

        GUI.DrawTexture(dixRect, useScreens[helpSection]);

        // The page arrows are squares of 5% of the screen width, centred vertically on the image.
        // Next sits a quarter-width in from the right edge and previous a quarter-width in from
        // the left. An arrow at the end of the range is drawn faded and does nothing.
        Rect helpButtonRect = new Rect(0, 0, Screen.width * 0.05f, Screen.width * 0.05f);
        helpButtonRect.y = dixRect.y + (dixRect.height / 2f) - helpButtonRect.height / 2f;

        helpButtonRect.x = Screen.width - 5 * helpButtonRect.width / 4f;

        GUIStyle noBGButton = GUI.skin.GetStyle("no background button");

        if (helpSection < useScreens.Length - 1)
        {
            GUI.color = Color.white;
            // Gamepad left and right change the page as well as the arrow buttons.
            if (XGUI.Button(helpButtonRect, nextHelpButton, noBGButton) || XInput.menuRight)
            {
                ClickSound(true);
                helpSection++;
            }
        }
        else
        {
            GUI.color = new Color(1, 1, 1, 0.3f);
            GUI.DrawTexture(helpButtonRect, nextHelpButton);
        }
        helpButtonRect.x = helpButtonRect.width / 4f;
        if (helpSection > 0)
        {
            GUI.color = Color.white;
            if (XGUI.Button(helpButtonRect, prevHelpButton, noBGButton) || XInput.menuLeft)
            {
                ClickSound(true);
                helpSection--;
            }
        }
        else
        {
            GUI.color = new Color(1, 1, 1, 0.3f);
            GUI.DrawTexture(helpButtonRect, prevHelpButton);
        }

        GUI.color = Color.white;

        // The close button is a 64-unit square centred on the image's top-left corner.
        Rect butRect = dixRect;
        butRect.width = 64 * XGUI.gscale;
        butRect.height = 64 * XGUI.gscale;
        butRect.x -= butRect.width / 2f;
        butRect.y -= butRect.height / 2f;
        if (XGUI.Button(butRect, string.Empty, GUI.skin.GetStyle("close button")))
        {
            showHelp = false;
        }

        Rect pageNumRect = dixRect;
        pageNumRect.y += pageNumRect.height;
        pageNumRect.width = 100 * XGUI.gscale;
        pageNumRect.x = dixRect.center.x - pageNumRect.width / 2f;

        // Page indicator counting from 1, for example "2/5".
        GUI.Label(pageNumRect, string.Empty + (helpSection + 1) + "/" + useScreens.Length);
    }

    /// <summary>
    /// Pending display choices. They take effect only through APPLY and are then kept by CONFIRM.
    /// </summary>
    private bool newFullScreen;
    private Resolution selectedResolution;
    private bool choosingRes;

    private bool showSoundOptions;

    private bool showControlOptions;

    internal bool invertGamepadLook;
    internal bool invertMouseLook;
    internal bool disableScreenshake;
    /// <summary>
    /// Draws rows by moving four rects down together by one stride per row. buttonCount gives each
    /// focusable control its gamepad index in draw order. While a resolution change waits for
    /// confirmation, only the confirm and cancel prompt is shown.
    /// </summary>
    public void DrawDisplayOptions()
    {
        GUIStyle menuLabel = GUI.skin.GetStyle("pause menu label");
        GUIStyle menuButton = GUI.skin.GetStyle("pause menu button");
        GUIStyle menuButtonHighlight = GUI.skin.GetStyle("pause menu button highlight");
        GUIStyle menuSelect = GUI.skin.GetStyle("pause menu select list");
        GUIStyle menuSelectActive = GUI.skin.GetStyle("pause menu select list active");

        Rect menuPos = XGUI.GScale(menuRect, true);

        Rect sliderPos = XGUI.GScale(menuSliderRect);
        sliderPos.x += menuPos.x;
        sliderPos.y += menuPos.y;

        Rect togglePos = XGUI.GScale(menuToggleRect);
        togglePos.x += menuPos.x;
        togglePos.y += menuPos.y;

        Rect buttonPos = XGUI.GScale(menuButtonRect);
        buttonPos.x += menuPos.x;
        buttonPos.y += menuPos.y;

        Rect labelPos = XGUI.GScale(menuLabelRect);
        labelPos.x += menuPos.x;
        labelPos.y += menuPos.y;

        float stride = menuLabelRect.height * XGUI.gscale;

        int buttonCount = 0;

        if (confirmResolution)
        {
            // A change left unconfirmed for 20 seconds of real time is reverted. Example: applied
            // at 100 s, reverted on the first draw after 120 s.
            if (Time.realtimeSinceStartup - resolutionChangeTime > 20)
            {
                CancelResolution();
            }
            else
            {
                labelPos.y += stride * 2;
                GUI.Label(labelPos, Localization.instance.Get("RESOLUTION CHANGED"), menuLabel);

                labelPos.y += stride * 2;
                if (XGUI.Button(labelPos, Localization.instance.Get("CONFIRM"), menuButton, menuButtonHighlight, buttonCount++))
                {
                    ConfirmResolution(selectedResolution, newFullScreen);
                    ClickSound();
                }

                labelPos.y += stride * 2;
                if (XGUI.Button(labelPos, Localization.instance.Get("CANCEL"), menuButton, menuButtonHighlight, buttonCount++))
                {
                    CancelResolution();
                    ClickSound();
                }
            }

            return;
        }

        if (XGUI.Button(labelPos, Localization.instance.Get("BACK"), menuButton, menuButtonHighlight, buttonCount++))
        {
            showDisplayOptions = false;
            XGUI.selectIndex = 0;
            XGUI.menuSelect = false;
            ClickSound();
        }

        sliderPos.y += stride * 2;
        buttonPos.y += stride * 2;
        labelPos.y += stride * 2;
        togglePos.y += stride * 2;
        GUI.Label(labelPos, Localization.instance.Get("SOFTWARE CURSOR"), menuLabel);
        // Each toggle only calls its setter when the returned value differs from the current one,
        // so preferences are written only on change.
        var probSC = XGUI.Toggle(togglePos, softwareCursor, string.Empty, buttonCount++);
        if (probSC != softwareCursor)
        {
            SetSoftwareCursor(probSC);
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;
        GUI.Label(labelPos, Localization.instance.Get("DAMAGE NUMBERS"), menuLabel);
        var showDN = XGUI.Toggle(togglePos, damageNumbers, string.Empty, buttonCount++);
        if (showDN != damageNumbers)
        {
            SetDamageNumbers(showDN);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;
        GUI.Label(labelPos, Localization.instance.Get("SHOW FPS COUNTER"), menuLabel);
        var showF = XGUI.Toggle(togglePos, fpsCounter, string.Empty, buttonCount++);
        if (showF != fpsCounter)
        {
            SetFPSCounter(showF);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;
        GUI.Label(labelPos, Localization.instance.Get("AUTOMATIC QUALITY"), menuLabel);
        var probAQ = XGUI.Toggle(togglePos, automaticQuality, string.Empty, buttonCount++);
        if (probAQ != automaticQuality)
        {
            SetAutomaticQuality(probAQ, false);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        // While automatic quality is on, the graphics rows are drawn at 10% alpha, get index -1 so
        // gamepad navigation skips them, and changes to them are ignored.
        Color buttonColour = Color.white;
        if (automaticQuality)
        {
            buttonColour = new Color(1, 1, 1, .1f);
        }

        GUI.color = buttonColour;

        GUI.Label(labelPos, Localization.instance.Get("VSYNC"), menuLabel);
        var isVSync = QualitySettings.vSyncCount > 0;
        var vSync = XGUI.Toggle(togglePos, isVSync, string.Empty, automaticQuality ? -1 : buttonCount++);
        if (!automaticQuality && vSync != isVSync)
        {
            SetVsync(vSync);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;
        GUI.Label(labelPos, Localization.instance.Get("SSAO"), menuLabel);
        var useSSAO = XGUI.Toggle(togglePos, ssao, string.Empty, automaticQuality ? -1 : buttonCount++);
        if (!automaticQuality && useSSAO != ssao)
        {
            SetSSAO(useSSAO);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;
        GUI.Label(labelPos, Localization.instance.Get("DOF"), menuLabel);
        var useDOF = XGUI.Toggle(togglePos, depthOfField, string.Empty, automaticQuality ? -1 : buttonCount++);
        if (!automaticQuality && useDOF != depthOfField)
        {
            SetDepthOfField(useDOF);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;
        GUI.Label(labelPos, Localization.instance.Get("Bloom"), menuLabel);
        var useBloom = XGUI.Toggle(togglePos, bloom, string.Empty, automaticQuality ? -1 : buttonCount++);
        if (!automaticQuality && useBloom != bloom)
        {
            SetBloom(useBloom);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;
        GUI.Label(labelPos, Localization.instance.Get("Shadows"), menuLabel);
        var useShadow = XGUI.Toggle(togglePos, shadow, string.Empty, automaticQuality ? -1 : buttonCount++);
        if (!automaticQuality && useShadow != shadow)
        {
            SetShadow(useShadow);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;
        GUI.Label(labelPos, Localization.instance.Get("Foliage"), menuLabel);
        var useFoliage = XGUI.Toggle(togglePos, enableFoliage, string.Empty, automaticQuality ? -1 : buttonCount++);
        if (!automaticQuality && useFoliage != enableFoliage)
        {
            SetFoliage(useFoliage);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        int currentQuality = QualitySettings.GetQualityLevel();
        // Cycles to the next quality level and wraps to 0 after the last. Example: with 6 levels,
        // level 5 becomes 0. The vsync value read before the change is applied again, because
        // switching quality levels also applies that level's own vsync setting.
        if (GUI.Button(labelPos, Localization.instance.Get("QUALITY: " + QualitySettings.names[currentQuality]), menuButton))
        {
            if (QualitySettings.GetQualityLevel() < QualitySettings.names.Length - 1)
            {
                QualitySettings.IncreaseLevel();
            }
            else
            {
                QualitySettings.SetQualityLevel(0);
            }

            SetQualityLevel(QualitySettings.GetQualityLevel());

            PerformanceManager.instance.UpdateScorchCount();
            SetVsync(isVSync);
            ClickSound();
        }

        sliderPos.y += stride * 1.5f;
        buttonPos.y += stride * 1.5f;
        labelPos.y += stride * 1.5f;
        togglePos.y += stride * 1.5f;
        GUI.color = Color.white;
        GUI.Label(labelPos, Localization.instance.Get("FULLSCREEN"), menuLabel);
        // Only the pending fullscreen choice changes here; APPLY applies it together with the
        // resolution.
        newFullScreen = XGUI.Toggle(togglePos, newFullScreen, string.Empty, buttonCount++);

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;
        GUI.Label(labelPos, Localization.instance.Get("RESOLUTION"), menuLabel);

        sliderPos.y += labelPos.height;
        buttonPos.y += labelPos.height;
        labelPos.y += labelPos.height;
        togglePos.y += labelPos.height;

        // The list contains the selected resolution plus every mode at least 1024 wide and 700
        // tall, or the current screen mode when nothing qualifies. The scroll view is three rows
        // high and its content is one item height per entry.
        if (choosingRes)
        {
            Rect scrollPos = labelPos;
            scrollPos.height = stride * 3;
            scrollPos.width += sliderPos.width;
            List<Resolution> validResolutions = new List<Resolution>();
            for (int i = 0; i < Screen.resolutions.Length; i++)
            {
                Resolution res = Screen.resolutions[i];
                if (res.width == selectedResolution.width && res.height == selectedResolution.height && res.refreshRate == selectedResolution.refreshRate)
                {
                    validResolutions.Add(res);
                }
                else if (res.height >= 700 && res.width >= 1024)
                {
                    validResolutions.Add(res);
                }
            }

            if (validResolutions.Count < 1)
            {
                validResolutions.Add(Screen.currentResolution);
            }

            Rect listHeight = XGUI.GScale(menuListItemRect);
            listHeight.height *= validResolutions.Count;
            resolutionScrollPos = GUI.BeginScrollView(scrollPos, resolutionScrollPos, listHeight);
            Rect scrollButtonPos = XGUI.GScale(menuListItemRect);
            for (int i = 0; i < validResolutions.Count; i++)
            {
                Resolution res = validResolutions[i];
                // The selected entry is drawn as a plain label but still takes a gamepad index, so
                // the indices of later entries keep their list positions.
                if (res.width == selectedResolution.width && res.height == selectedResolution.height && res.refreshRate == selectedResolution.refreshRate)
                {
                    GUI.Label(scrollButtonPos, res.width + "x" + res.height + "@" + res.refreshRate + "Hz", menuSelectActive);
                    scrollButtonPos.y += scrollButtonPos.height;
                    ++buttonCount;
                }
                else
                {
                    if (
                        XGUI.Button(scrollButtonPos, res.width + "x" + res.height + "@" + res.refreshRate + "Hz", menuSelect, menuSelectActive, buttonCount++))
                    {
                        selectedResolution = res;
                        choosingRes = false;
                        ClickSound();
                    }
                    scrollButtonPos.y += scrollButtonPos.height;
                }
            }

            GUI.EndScrollView();

            sliderPos.y += stride;
            buttonPos.y += stride;
            labelPos.y += stride;
            togglePos.y += stride;
        }
        else
        {
            Rect resPos = XGUI.GScale(menuListItemRect);
            resPos.x += labelPos.x;
            resPos.y += labelPos.y;
            Resolution cRes = selectedResolution;
            if (XGUI.Button(resPos, cRes.width + "x" + cRes.height + "@" + cRes.refreshRate + "Hz", menuSelectActive, menuSelectActive, buttonCount++))
            {
                choosingRes = true;
                ClickSound();
            }
            sliderPos.y += stride;
            buttonPos.y += stride;
            labelPos.y += stride;
            togglePos.y += stride;

            // APPLY only appears when the pending resolution, refresh rate or fullscreen choice
            // differs from the confirmed state.
            if (currentResolution.width != selectedResolution.width
                || currentResolution.height != selectedResolution.height
                || currentResolution.refreshRate != selectedResolution.refreshRate
                || newFullScreen != Screen.fullScreen)
            {
                if (XGUI.Button(labelPos, Localization.instance.Get("APPLY"), menuButton, menuButtonHighlight, buttonCount++))
                {
                    ClickSound();
                    SetResolution(selectedResolution, newFullScreen);
                    choosingRes = false;
                }
            }
        }

        sliderPos.y += stride * 2f;
        buttonPos.y += stride * 2f;
        labelPos.y += stride * 2f;
        togglePos.y += stride * 2f;
    }

    /// <summary>
    /// Each slider runs 0..1 and its label shows the value floored to a percent, so 0.756 reads
    /// 75%. The setter is only called when the slider value changed.
    /// </summary>
    public void DrawSoundOptions()
    {
        GUIStyle menuLabel = GUI.skin.GetStyle("pause menu label");
        GUIStyle menuButton = GUI.skin.GetStyle("pause menu button");
        GUIStyle menuButtonHighlight = GUI.skin.GetStyle("pause menu button highlight");

        Rect menuPos = XGUI.GScale(menuRect, true);

        Rect sliderPos = XGUI.GScale(menuSliderRect);
        sliderPos.x += menuPos.x;
        sliderPos.y += menuPos.y;

        Rect togglePos = XGUI.GScale(menuToggleRect);
        togglePos.x += menuPos.x;
        togglePos.y += menuPos.y;

        Rect buttonPos = XGUI.GScale(menuButtonRect);
        buttonPos.x += menuPos.x;
        buttonPos.y += menuPos.y;

        Rect labelPos = XGUI.GScale(menuLabelRect);
        labelPos.x += menuPos.x;
        labelPos.y += menuPos.y;

        float stride = menuLabelRect.height * XGUI.gscale * 1.2f;

        int buttonCount = 0;

        if (XGUI.Button(labelPos, Localization.instance.Get("BACK"), menuButton, menuButtonHighlight, buttonCount++))
        {
            showSoundOptions = false;
            ClickSound();
        }

        sliderPos.y += stride * 2f;
        buttonPos.y += stride * 2f;
        labelPos.y += stride * 2f;
        togglePos.y += stride * 2f;

        GUI.Label(labelPos, Localization.instance.Get("MASTER VOLUME") + " (" + Mathf.FloorToInt(100f * masterVolume) + "%)", menuLabel);

        float probV = XGUI.HorizontalSlider(sliderPos, masterVolume, 0, 1, buttonCount++);
        if (probV != masterVolume)
        {
            SetMasterVolume(probV);
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        GUI.Label(labelPos, Localization.instance.Get("MUSIC VOLUME") + " (" + Mathf.FloorToInt(100f * musicVolume) + "%)", menuLabel);

        probV = XGUI.HorizontalSlider(sliderPos, musicVolume, 0, 1, buttonCount++);
        if (probV != musicVolume)
        {
            SetMusicVolume(probV);
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        GUI.Label(labelPos, Localization.instance.Get("DIALOGUE VOLUME") + " (" + Mathf.FloorToInt(100f * dialogueVolume) + "%)", menuLabel);

        probV = XGUI.HorizontalSlider(sliderPos, dialogueVolume, 0, 1, buttonCount++);
        if (probV != dialogueVolume)
        {
            SetDialogueVolume(probV);
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        GUI.Label(labelPos, Localization.instance.Get("VOICE CHAT VOLUME") + " (" + Mathf.FloorToInt(100f * voiceVolume) + "%)", menuLabel);

        probV = XGUI.HorizontalSlider(sliderPos, voiceVolume, 0, 1, buttonCount++);
        if (probV != voiceVolume)
        {
            SetVoiceVolume(probV);
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        GUI.Label(labelPos, Localization.instance.Get("EFFECTS VOLUME") + " (" + Mathf.FloorToInt(100f * effectsVolume) + "%)", menuLabel);

        probV = XGUI.HorizontalSlider(sliderPos, effectsVolume, 0, 1, buttonCount++);
        if (probV != effectsVolume)
        {
            SetEffectsVolume(probV);
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;
    }

    /// <summary>
    /// Mouse and other devices see different wording, but the first sensitivity and invert rows
    /// always edit the mouse-look fields. Sensitivity sliders run from 0.02 to 2.0.
    /// </summary>
    public void DrawControlOptions()
    {
        GUIStyle menuLabel = GUI.skin.GetStyle("pause menu label");
        GUIStyle menuButton = GUI.skin.GetStyle("pause menu button");
        GUIStyle menuButtonHighlight = GUI.skin.GetStyle("pause menu button highlight");

        Rect menuPos = XGUI.GScale(menuRect, true);

        Rect sliderPos = XGUI.GScale(menuSliderRect);
        sliderPos.x += menuPos.x;
        sliderPos.y += menuPos.y;

        Rect togglePos = XGUI.GScale(menuToggleRect);
        togglePos.x += menuPos.x;
        togglePos.y += menuPos.y;

        Rect buttonPos = XGUI.GScale(menuButtonRect);
        buttonPos.x += menuPos.x;
        buttonPos.y += menuPos.y;

        Rect labelPos = XGUI.GScale(menuLabelRect);
        labelPos.x += menuPos.x;
        labelPos.y += menuPos.y;

        float stride = menuLabelRect.height * XGUI.gscale * 1.2f;

        int buttonCount = 0;

        if (XGUI.Button(labelPos, Localization.instance.Get("BACK"), menuButton, menuButtonHighlight, buttonCount++))
        {
            showControlOptions = false;
            ClickSound();
        }

        sliderPos.y += stride * 2f;
        buttonPos.y += stride * 2f;
        labelPos.y += stride * 2f;
        togglePos.y += stride * 2f;
        GUI.Label(labelPos, Localization.instance.Get("DISABLE SCREEN SHAKE"), menuLabel);

        var disableSS = XGUI.Toggle(togglePos, disableScreenshake, string.Empty, buttonCount++);
        if (disableSS != disableScreenshake)
        {
            SetDisableScreenshake(disableSS);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        if (XInput.inputType == XInput.InputType.MOUSE)
        {
            GUI.Label(labelPos, Localization.instance.Get("MOUSELOOK SENSITIVITY") + " (" + Mathf.FloorToInt(mouseSensitivity * 100f) + "%)", menuLabel);
        }
        else
        {
            GUI.Label(labelPos, Localization.instance.Get("LOOK SENSITIVITY") + " (" + Mathf.FloorToInt(mouseSensitivity * 100f) + "%)", menuLabel);
        }

        float probV = XGUI.HorizontalSlider(sliderPos, mouseSensitivity, 0.02f, 2.0f, buttonCount++);
        if (probV != mouseSensitivity)
        {
            SetMouseSensitivity(probV);
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        if (XInput.inputType == XInput.InputType.MOUSE)
        {
            GUI.Label(labelPos, Localization.instance.Get("INVERT MOUSELOOK"), menuLabel);
        }
        else
        {
            GUI.Label(labelPos, Localization.instance.Get("INVERT LOOK"), menuLabel);
        }

        var invert = XGUI.Toggle(togglePos, invertMouseLook, string.Empty, buttonCount++);
        if (invert != invertMouseLook)
        {
            SetInvertMouseLook(invert);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        GUI.Label(labelPos, Localization.instance.Get("DISABLE GAMEPAD"), menuLabel);
        var useGam = XGUI.Toggle(togglePos, XInput.disableGamepad, string.Empty, buttonCount++);
        if (useGam != XInput.disableGamepad)
        {
            SetDisableGamepad(useGam);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        GUI.Label(labelPos, Localization.instance.Get("GAMEPAD LOOK SENSITIVITY") + " (" + Mathf.FloorToInt(gamepadLookSensitivity * 100f) + "%)", menuLabel);

        probV = XGUI.HorizontalSlider(sliderPos, gamepadLookSensitivity, 0.02f, 2.0f, buttonCount++);
        if (probV != gamepadLookSensitivity)
        {
            SetGamepadLookSensitivity(probV);
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        GUI.Label(labelPos, Localization.instance.Get("INVERT GAMEPAD LOOK"), menuLabel);

        invert = XGUI.Toggle(togglePos, invertGamepadLook, string.Empty, buttonCount++);
        if (invert != invertGamepadLook)
        {
            SetInvertGamepadLook(invert);
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        GUI.Label(labelPos, Localization.instance.Get("PAUSE IN BACKGROUND"), menuLabel);

        var pauseInBack = XGUI.Toggle(togglePos, pauseInBG, string.Empty, buttonCount++);
        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        if (pauseInBack != pauseInBG)
        {
            SetPauseInBG(pauseInBack);
            ClickSound();
        }
    }

    /// <summary>
    /// Pausing in the background is done by turning runInBackground off. While connected,
    /// runInBackground is left as it is, but the preference is still saved.
    /// </summary>
    public void SetPauseInBG(bool on)
    {
        pauseInBG = on;

        if (!NetworkManager.connected)
        {
            Application.runInBackground = !on;
        }

        PlayerPrefs.SetInt("PauseInBG", on ? 1 : 0);
    }

    public void SetDisableScreenshake(bool on)
    {
        disableScreenshake = on;
        PlayerPrefs.SetInt("DisableScreenshake", on ? 1 : 0);
    }

    /// <summary>
    /// Keeps the confirmed resolution's size and saves the windowed state.
    /// </summary>
    public void SetWindowed()
    {
        Screen.SetResolution(currentResolution.width, currentResolution.height, false);
        PlayerPrefs.SetInt("fullScreen", 0);
    }

    /// <summary>
    /// Goes back to the confirmed resolution and the fullscreen state captured by SetResolution.
    /// </summary>
    public void CancelResolution()
    {
        confirmResolution = false;
        Screen.SetResolution(currentResolution.width, currentResolution.height, oldFullScreen, currentResolution.refreshRate);
    }

    /// <summary>
    /// Makes the pending resolution the confirmed one and saves it as "WIDTHxHEIGHT@RATE" together
    /// with the fullscreen flag.
    /// </summary>
    public void ConfirmResolution(Resolution res, bool fs)
    {
        currentResolution = res;
        PlayerPrefs.SetString("resolution", res.width + "x" + res.height + "@" + res.refreshRate);
        PlayerPrefs.SetInt("fullScreen", fs ? 1 : 0);
        confirmResolution = false;
    }

    private bool confirmResolution;
    private bool oldFullScreen;
    private float resolutionChangeTime;

    /// <summary>
    /// Applies the resolution at once but leaves currentResolution unchanged, so CancelResolution
    /// or the 20-second timeout can restore it. It also records the fullscreen state to go back to.
    /// </summary>
    public void SetResolution(Resolution res, bool fs)
    {
        resolutionChangeTime = Time.realtimeSinceStartup;
        oldFullScreen = Screen.fullScreen;
        confirmResolution = true;
        Screen.SetResolution(res.width, res.height, fs, res.refreshRate);
    }

    internal bool softwareCursor;

    private bool quitting;
    private bool endingGame;
    /// <summary>
    /// resume delegate saved while an online progress reset runs; ResetProgressComplete calls it.
    /// </summary>
    private Action resetResume;
    private bool resettingData;

    public void DrawMenu()
    {
        DrawMenu(UnPause);
    }

    private bool showDisplayOptions;
    /// <summary>
    /// Draws whichever layer is active: help, the quit notice, credits, display, sound or control
    /// options, or the reset notice. Otherwise it draws the main list. resume is what RESUME, a
    /// local progress clear and the exit buttons call to close the menu.
    /// </summary>
    public void DrawMenu(Action resume)
    {
        if (showHelp)
        {
            DrawHelp();
            return;
        }

        XGUI.ResetGamepad();

        // True only in a level that is still running and counts as a game level. It turns the
        // first button into RESUME and enables restart and disconnect.
        bool allowPauseGUI = !Level.instance.Ended() && !Level.instance.isNonGameLevel;

        GUIStyle menuLabel = GUI.skin.GetStyle("pause menu label");
        GUIStyle menuButton = GUI.skin.GetStyle("pause menu button");
        GUIStyle menuButtonHighlight = GUI.skin.GetStyle("pause menu button highlight");
        GUIStyle menuLangButton = GUI.skin.GetStyle("pause menu language button");
        GUIStyle menuLangButtonHighlight = GUI.skin.GetStyle("pause menu language button highlight");

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), pauseBlackOutTex);

        if (quitting)
        {
            GUI.Label(new Rect((Screen.width / 2) - 100, 100, 200, 50), Localization.instance.Get("QUITTING - PLEASE WAIT"));
            return;
        }

        GUI.color = Color.white;

        if (showCredits)
        {
            DrawCredits();
            return;
        }

        if (showDisplayOptions)
        {
            DrawDisplayOptions();
            return;
        }

        if (showSoundOptions)
        {
            DrawSoundOptions();
            return;
        }

        if (showControlOptions)
        {
            DrawControlOptions();
            return;
        }

        Rect menuPos = XGUI.GScale(menuRect, true);

        Rect sliderPos = XGUI.GScale(menuSliderRect);
        sliderPos.x += menuPos.x;
        sliderPos.y += menuPos.y;

        Rect togglePos = XGUI.GScale(menuToggleRect);
        togglePos.x += menuPos.x;
        togglePos.y += menuPos.y;

        Rect buttonPos = XGUI.GScale(menuButtonRect);
        buttonPos.x += menuPos.x;
        buttonPos.y += menuPos.y;

        Rect labelPos = XGUI.GScale(menuLabelRect);
        labelPos.x += menuPos.x;
        labelPos.y += menuPos.y;

        if (resettingData)
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), pauseBlackOutTex);
            GUI.Label(new Rect((Screen.width / 2) - 100, 100, 200, 50), Localization.instance.Get("CLEARING PROGRESS - PLEASE WAIT"));
            return;
        }

        int buttonCount = 0;

        float stride = menuLabelRect.height * XGUI.gscale * 1.2f;

        if (XGUI.Button(labelPos,
                Localization.instance.Get(allowPauseGUI ? "RESUME" : "BACK"),
                menuButton,
                menuButtonHighlight,
                buttonCount++))
        {
            ClickSound();
            resetData = false;
            resume();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        if (XGUI.Button(labelPos,
                Localization.instance.Get("DISPLAY OPTIONS"),
                menuButton,
                menuButtonHighlight,
                buttonCount++))
        {
            showDisplayOptions = true;
            XGUI.selectIndex = 0;
            XGUI.menuSelect = false;
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        // Language flags sit in one row, 60 pixels wide and 64 pixels apart, without GUI scaling.
        // Only activated languages are shown and the current one is highlighted.
        Rect languageButtonPos = labelPos;
        languageButtonPos.width = 60f;
        foreach (Localization.LanguageFile file in Localization.instance.languages)
        {
            if (!file.activated)
                continue;
            if (
                XGUI.Button(languageButtonPos, file.flag, file.name == Localization.instance.currentLanguage ? menuLangButtonHighlight : menuLangButton, menuLangButtonHighlight, buttonCount++))
            {
                ClickSound();
                Localization.instance.currentLanguage = file.name;
            }
            languageButtonPos.x += 64;
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        if (XGUI.Button(labelPos,
                Localization.instance.Get("AUDIO OPTIONS"),
                menuButton,
                menuButtonHighlight,
                buttonCount++))
        {
            showSoundOptions = true;
            XGUI.selectIndex = 0;
            XGUI.menuSelect = false;
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        if (XGUI.Button(labelPos,
                Localization.instance.Get("CONTROL OPTIONS"),
                menuButton,
                menuButtonHighlight,
                buttonCount++))
        {
            showControlOptions = true;
            XGUI.selectIndex = 0;
            XGUI.menuSelect = false;
            ClickSound();
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        if (XGUI.Button(labelPos,
                Localization.instance.Get("CREDITS"),
                menuButton,
                menuButtonHighlight,
                buttonCount++))
        {
            ClickSound();
            Muzak.instance.PlayCreditsMusic();

            showCredits = true;
            resetData = false;
            XGUI.selectIndex = 0;
            XGUI.menuSelect = false;
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        if (allowPauseGUI)
        {
            // Restart is offered only to the network master, and unpauses before reloading.
            if (NetworkManager.isMaster)
            {
                if (XGUI.Button(labelPos,
                        Localization.instance.Get("RESTART LEVEL"),
                        menuButton,
                        menuButtonHighlight,
                        buttonCount++))
                {
                    ClickSound();
                    UnPause();
                    Level.instance.ReloadLevel();
                }
            }

            sliderPos.y += stride;
            buttonPos.y += stride;
            labelPos.y += stride;
            togglePos.y += stride;
        }
        else if (LevelManager.instance.CompletedTutorial())
        {
            if (resetData)
            {
                GUI.Label(labelPos, Localization.instance.Get("LOSE ALL PROGRESS?"), menuLabel);
                sliderPos.y += stride;
                buttonPos.y += stride;
                labelPos.y += stride;
                togglePos.y += stride;

                Rect yesNoButtonPos = labelPos;
                yesNoButtonPos.width = labelPos.width + buttonPos.width;
                yesNoButtonPos.width /= 2f;

                if (XGUI.Button(yesNoButtonPos,
                        Localization.instance.Get("YES"),
                        menuButton,
                        menuButtonHighlight,
                        buttonCount++))
                {
                    ClickSound();
                    // A signed-in user's progress is reset online. The menu then shows a waiting
                    // notice until ResetProgressComplete runs. Otherwise map progress and research
                    // are cleared locally and the menu closes.
                    if (WebSocial.instance.localUser.authenticated)
                    {
                        resetResume = resume;
                        resettingData = true;
                        resetData = false;
                        WebSocial.instance.ResetUserProgress(ResetProgressComplete);
                    }
                    else
                    {
                        CampaignMap.instance.ClearLevelProgress();
                        ResearchResourceManager.instance.ClearResearch();
                        resume();
                    }
                }

                yesNoButtonPos.x += yesNoButtonPos.width;
                if (XGUI.Button(yesNoButtonPos,
                        Localization.instance.Get("NO"),
                        menuButton,
                        menuButtonHighlight,
                        buttonCount++))
                {
                    ClickSound();
                    resetData = false;
                }

                sliderPos.y += stride;
                buttonPos.y += stride;
                labelPos.y += stride;
                togglePos.y += stride;
            }
            else
            {
                if (XGUI.Button(labelPos,
                        Localization.instance.Get("CLEAR PROGRESS"),
                        menuButton,
                        menuButtonHighlight,
                        buttonCount++))
                {
                    ClickSound();
                    resetData = true;
                }

                // Two strides here match the label row plus the yes/no row of the confirming
                // state, so the exit button stays at the same height either way.
                sliderPos.y += stride * 2f;
                buttonPos.y += stride * 2f;
                labelPos.y += stride * 2f;
                togglePos.y += stride * 2f;
            }
        }
        else
        {
            sliderPos.y += stride * 2f;
            buttonPos.y += stride * 2f;
            labelPos.y += stride * 2f;
            togglePos.y += stride * 2f;
        }

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        // In the level selector the exit quits to the intro. A connected master must press twice:
        // the first press sets endingGame and relabels the button, and the second disconnects.
        // UnPause clears endingGame.
        if (Level.instance.isLevelSelectorLevel)
        {
            string endText = "QUIT GAME";
            bool isMultiplayerMaster = NetworkManager.connected && NetworkManager.isMaster;
            if (isMultiplayerMaster && endingGame)
            {
                endText = "ARE YOU SURE?";
            }
            if (XGUI.Button(labelPos,
                    Localization.instance.Get(endText),
                    menuButton,
                    menuButtonHighlight,
                    buttonCount++))
            {
                ClickSound();
                if (!isMultiplayerMaster ||
                    endingGame)
                {
                    resume();
                    LevelManager.instance.lastLevel = Application.loadedLevelName;
                    LevelManager.instance.lastLevelFirstTimeCompleted = false;
                    ResearchResourceManager.instance.collected = 0;
                    NetworkManager.instance.Disconnect();
                    LevelManager.instance.LoadIntro();
                }
                else
                {
                    endingGame = true;
                }
            }
        }
        else if (Application.loadedLevel > 1)
        {
            string endText = "LEAVE LEVEL";
            bool isMultiplayerMaster = NetworkManager.connected && NetworkManager.isMaster;
            // A connected client sees "QUIT GAME" but takes the same path back to the menu.
            if (NetworkManager.connected && !NetworkManager.isMaster)
            {
                endText = "QUIT GAME";
            }
            else if (isMultiplayerMaster && endingGame)
            {
                endText = "ARE YOU SURE?";
            }

            if (XGUI.Button(labelPos,
                    Localization.instance.Get(endText),
                    menuButton,
                    menuButtonHighlight,
                    buttonCount++))
            {
                ClickSound();
                if (!isMultiplayerMaster ||
                    endingGame)
                {
                    resume();
                    LevelManager.instance.lastLevel = Application.loadedLevelName;
                    LevelManager.instance.lastLevelFirstTimeCompleted = false;
                    ResearchResourceManager.instance.collected = 0;
                    Level.instance.InGameBackToMenu();
                }
                else
                {
                    endingGame = true;
                }
            }
        }
        else
        {
            if (XGUI.Button(labelPos,
                    Localization.instance.Get("QUIT MCDROID"),
                    menuButton,
                    menuButtonHighlight,
                    buttonCount++))
            {
                // Quitting is deferred by one frame through DoQuit, so the quitting notice is
                // drawn first.
                ClickSound();
                resetData = false;
                quitting = true;
                StartCoroutine(DoQuit());
            }
        }
        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        // Only the master of a connected, running game gets DISCONNECT. It resets the last-level
        // bookkeeping and loads the intro.
        if (allowPauseGUI && NetworkManager.connected && NetworkManager.isMaster)
        {
            if (XGUI.Button(labelPos,
                    Localization.instance.Get("DISCONNECT"),
                    menuButton,
                    menuButtonHighlight,
                    buttonCount++))
            {
                ClickSound();
                resume();
                NetworkManager.instance.Disconnect();
                LevelManager.instance.lastLevel = Application.loadedLevelName;
                LevelManager.instance.lastLevelFirstTimeCompleted = false;
                ResearchResourceManager.instance.collected = 0;
                LevelManager.instance.LoadIntro();
            }

            sliderPos.y += stride;
            buttonPos.y += stride;
            labelPos.y += stride;
            togglePos.y += stride;
        }

        // Two empty rows separate FEEDBACK from the buttons above it.
        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        sliderPos.y += stride;
        buttonPos.y += stride;
        labelPos.y += stride;
        togglePos.y += stride;

        if (XGUI.Button(labelPos,
                Localization.instance.Get("FEEDBACK"),
                menuButton,
                menuButtonHighlight,
                buttonCount++))
        {
            ClickSound();
            Application.OpenURL("http://feedback.example/");
        }
    }

    private Vector2 resolutionScrollPos = Vector2.zero;

    private IEnumerator DoQuit()
    {
        // Waits one frame before quitting.
        yield return null;
        Application.Quit();
    }

    /// <summary>
    /// Called when the online reset ends. The menu is closed through the saved resume either way.
    /// On success the title mode is set and a different scene is loaded: scene 0 from scene 1,
    /// scene 1 from any other.
    /// </summary>
    public void ResetProgressComplete(bool reset)
    {
        resettingData = false;
        resetResume();

        if (reset)
        {
            NNManager.instance.SetMode(NNMODE.TITLE);
            if (Application.loadedLevel == 1)
            {
                Application.LoadLevel(0);
            }
            else
            {
                Application.LoadLevel(1);
            }
        }
    }

    /// <summary>
    /// Running y offset for boss bars within one GUI pass. OnGUI sets it to 0, and each drawn bar
    /// adds its own height, so bars stack downward.
    /// </summary>
    public float bossHealthBarOffset;
    public Rect bossBarRect;
    public Rect bossIconRect;

    /// <summary>
    /// Draws one boss bar, centred horizontally, with its icon to the left. Nothing is drawn until
    /// health has been assigned, or while either scale curve is at or below zero for visibleTime.
    /// Scaling is done through GUI.matrix and reset at the end.
    /// </summary>
    public void DrawBossHealthBar(Texture2D icon, Stats stats, float visibleTime)
    {
        if (!stats.healthAssigned)
        {
            return;
        }

        Rect barPos = XGUI.GScale(bossBarRect);
        barPos.x += ((Screen.width / 2f) - (barPos.width / 2f));
        barPos.y += bossHealthBarOffset;
        // The offset grows even when the bar is scaled to nothing, so the next bar keeps its slot.
        bossHealthBarOffset += barPos.height;

        float sX = ObjectManager.instance.healthBarScaleCurveX.Evaluate(visibleTime);
        float sY = ObjectManager.instance.healthBarScaleCurveY.Evaluate(visibleTime);

        Rect iconPos = XGUI.GScale(bossIconRect);
        iconPos.x += (barPos.x - iconPos.width);
        // Icon height follows the texture's aspect ratio from the scaled width, and the icon is
        // centred vertically on the bar.
        iconPos.height = iconPos.width * icon.height / icon.width;
        iconPos.y += (barPos.y + (barPos.height / 2f) - (iconPos.height / 2f));

        GUI.color = Color.white;

        if (sX > 0 && sY > 0)
        {
            Matrix4x4 origMat = GUI.matrix;
            GUIUtility.ScaleAroundPivot(new Vector2(sX, sY), barPos.center);

            GUI.Label(barPos, string.Empty, "boss healthbar border");
            float oWidth = barPos.width;
            float eHealth = stats.health;
            float aHealth = stats.maxHealth;
            // Health above maximum is capped, so the bar never grows past its border. Example: 45
            // of 100 on a 300-pixel bar fills 135 pixels.
            if (eHealth > aHealth)
            {
                eHealth = aHealth;
            }
            float newWidth = oWidth * eHealth / aHealth;
            barPos.width = newWidth;

            Color healthColour = stats.isEnemy ? instance.enemyHealthBarColour : instance.friendlyHealthBarColour;
            float targetAlpha = 1;
            // Below about 45% health, alpha pulses between 0.5 and 1, since (sin + 3) / 4 spans
            // that range.
            if (eHealth < aHealth / 2.2f)
            {
                targetAlpha *= (Mathf.Sin((NetworkManager.time - stats.lastDamageTime) * 8f) + 3) / 4f;
            }
            healthColour.a = targetAlpha;

            barPos.width = oWidth;
            Rect backBarPos = barPos;
            // Friendly bars get a black backing 2 pixels larger on every side; enemy backing
            // matches the bar.
            if (!stats.isEnemy)
            {
                backBarPos.width += 4;
                backBarPos.x -= 2;
                backBarPos.height += 4;
                backBarPos.y -= 2;
            }

            GUI.color = Color.black;
            GUI.DrawTexture(backBarPos, ObjectManager.instance.healthBar);

            barPos.width = newWidth;
            GUI.color = healthColour;
            GUI.DrawTexture(barPos, ObjectManager.instance.healthBar);

            float lastDamaged = Mathf.Max(stats.lastHealTime, stats.lastDamageTime);
            // For damageChunkDuration after the latest hit or heal, a segment is drawn right after
            // the fill in the damage or heal colour. Its width is the chunk's share of max health,
            // for example a 20-point chunk of 100 on a 300-pixel bar is 60 pixels. Its alpha falls
            // as time passes.
            if (NetworkManager.time - lastDamaged < stats.damageChunkDuration)
            {
                float a = (1 - (NetworkManager.time - lastDamaged - stats.damageChunkDuration)) / stats.damageChunkDuration;

                if (stats.isEnemy)
                {
                    healthColour = instance.enemyHealthBarDamageColour;
                    if (stats.damageChunkAmount < 0)
                    {
                        healthColour = instance.enemyHealthBarHealColour;
                    }
                }
                else
                {
                    healthColour = instance.friendlyHealthBarDamageColour;
                    if (stats.damageChunkAmount < 0)
                    {
                        healthColour = instance.friendlyHealthBarHealColour;
                    }
                }

                healthColour.a = a;
                GUI.color = healthColour;
                Rect barChunkPos = barPos;
                barChunkPos.width = oWidth * stats.damageChunkAmount / stats.maxHealth;
                barChunkPos.x += barPos.width;
                GUI.DrawTexture(barChunkPos, ObjectManager.instance.healthBar);
                GUI.color = Color.white;
            }

            GUI.color = Color.white;
            GUI.DrawTexture(iconPos, icon);

            GUI.matrix = origMat;
        }
    }

    #region ingame gui

    #region icon healthbar

    public Texture2D iconDamageBackground;

    public Texture2D golemHealthIconSolid;
    public Texture2D golemHealthIcon;
    public Rect golemHealthIconRect;

    public Texture2D shuttleHealthIconSolid;
    public Texture2D shuttleHealthIcon;
    public Rect shuttleHealthIconRect;

    public Texture2D playerDeadIcon;
    public Texture2D playerHealthIconSolid;
    public Texture2D playerHealthIcon;
    public Texture2D playerHealthIconBG;
    public Texture2D playerHealthIconHighlight;
    public Rect playerHealthIconRect;

    public AnimationCurve healthIconDamageScale;
    public AnimationCurve healthIconDamageGlowAlpha;
    #endregion
    #region radar
    public Texture2D locatorArrow;
    #endregion
    #region dynamic healthbar

    /// <summary>
    /// Scale curves for the change between bar and icon. Start stores the longer duration of each
    /// pair in the lengths below.
    /// </summary>
    public AnimationCurve bar2IconBarScale;
    public AnimationCurve bar2IconIconScale;
    public AnimationCurve icon2BarBarScale;
    public AnimationCurve icon2BarIconScale;

    internal float bar2IconLength;
    internal float icon2BarLength;
    #endregion
    #region score screen element

    public Texture2D scoreIcon;

    public Rect scoreIconRect;
    public Rect scoreLabelRect;
    public Rect comboIconRect;

    public Texture2D comboBGTexture;

    #endregion
    #region gold screen element
    public Texture2D goldIcon;

    public Rect goldIconRect;
    public Rect goldLabelRect;
    public Rect goldContainerRect;

    /// <summary>
    /// When set, DrawGold draws the gold icon and label at 20% alpha.
    /// </summary>
    internal bool hideGold;

    #endregion
    #region resources SCREEN ELEMENT
    public Texture2D resourceBGIcon;

    public Rect resourceIconRect;
    public Rect resourceLabelRect;
    public Rect resourceContainerRect;
    public Rect researchButtonRect;

    public Color resourceColor = Color.blue;

    /// <summary>
    /// When set, DrawResources draws at 20% alpha.
    /// </summary>
    internal bool hideResources;
    #endregion

    #region wave GUI areas
    /// <summary>
    /// Whether the normal and endless wave counters should be driven. Start sets both from which
    /// generators exist, and the Enable and Disable methods change them later.
    /// </summary>
    private bool waveGUIEnabled;
    private bool endlessWaveGUIEnabled;

    public Texture[] incomingWaveTicks;
    public Texture incomingWaveBG;
    public Texture incomingWaveBGRim;
    public Rect waveWarningRect;

    public AnimationCurve waveStartScaleCurve;
    public AnimationCurve waveStartAlphaCurve;

    public Texture2D assaultModeOn;
    public Texture2D assaultModeOff;

    public float assaultModeWidth = 90;
    public float assaultModeYOffset = 150;

    public Rect consumableRect = new Rect(0, 200, 64, 64);

    public AnimationCurve waveSpawnIndicatorScaleCurve;
    public AnimationCurve waveSpawnIndicatorAlphaCurve;
    public AnimationCurve waveSpawnIndicatorPulseCurve;
    public AnimationCurve waveSpawnIndicatorPulseAlphaCurve;

    public AnimationCurve activeIconPulseCurve;

    /// <summary>
    /// Countdown text and visibility, set by SetCountdown and cleared by HideCountdown.
    /// </summary>
    private string countdownTitle;
    private bool countdownActive;
    public Rect countDownPosition;

    /// <summary>
    /// Help message text and visibility. SetHelpMessage and HideHelpMessage change them, optionally
    /// after a delay.
    /// </summary>
    private string helpMessage;
    private bool helpMessageActive;
    public Rect helpMessagePosition;
    #endregion

    #region shop button
    public Texture2D openShopButton;
    #endregion

    #region button aftertouch
    public AnimationCurve buttonAftertouchScaleCurve;

    /// <summary>
    /// One short pop effect. anchor is a world point copied when the effect is created, guiPos
    /// gives an offset and size in unscaled GUI units, and start is the network time it began.
    /// </summary>
    public class ButtonAftertouch
    {
        public Vector3 anchor;
        public Texture tex;
        public Rect guiPos;
        public float start;
    }

    List<ButtonAftertouch> aftertouches = new List<ButtonAftertouch>();

    #endregion
    #region info zoom areas
    internal InfoButton zoomButton;

    #region zoom stuff
    /// <summary>
    /// Queue of buttons waiting to open, oldest first. Update opens them one at a time, and
    /// PressInfoButton removes a button when it opens.
    /// </summary>
    List<InfoButton> infoButtons = new List<InfoButton>();

    /// <summary>
    /// An info point that can be zoomed to. A negative zoomDistance means the camera does not move.
    /// A picture replaces the text bubble. closeTransform anchors the close button when there is no
    /// description. slowTime slows the game during the zoom.
    /// </summary>
    [System.Serializable]
    public class InfoButton
    {
        public Transform transform;
        public Vector3 offset;
        public float zoomDistance = 5f;
        public string description;
        public bool activated;
        public float createdTime;
        public float activatedTime;
        public Texture2D picture;
        public bool useRotation;
        public Transform closeTransform;

        public bool slowTime = true;

        /// <summary>
        /// Marks the button used and keeps the time of the first activation only; later calls
        /// change nothing.
        /// </summary>
        public void Clear()
        {
            if (!activated)
            {
                activated = true;
                activatedTime = Time.realtimeSinceStartup;
            }
        }
    }

    /// <summary>
    /// Seconds of real time for both zoom in and zoom out. infoZoomStart can lie in the future
    /// while a clicked button finishes shrinking.
    /// </summary>
    public float infoZoomTime = .3f;
    private float infoZoomStart;
    internal bool infoZoomActive;
    internal bool infoZoomTransition;
    private bool infoZoomAllowInteraction;
    private Vector3 infoZoomPos;
    private Vector3 infoZoomCameraStart;
    private Quaternion infoZoomCameraStartRotation, infoZoomCameraTargetRotation;

    public Texture2D infoButtonTex;

    public AnimationCurve buttonPulseCurve;

    public AnimationCurve infoButtonExpandCurve;
    public AnimationCurve infoButtonShrinkCurve;
    #endregion

    public Rect zoomInfoBox;
    public Rect zoomInfoTailRect;
    public Texture2D zoomInfoBoxTail;

    // zoom in
    internal bool infoZoomClosing;
    private float infoZoomCloseTime;

    public Rect infoZoomCloseRect;
    public Rect infoZoomPicCloseRect;

    public Texture2D infoZoomCloseButton;
    public Rect infoZoomCloseRectGamepad;

    bool backButtonWasShowing;
    #endregion

    /// <summary>
    /// Incidental HUD is hidden while the GUI is hidden, or while a zoom is open that was not
    /// started with interaction allowed.
    /// </summary>
    public bool hideIncidentalGUI
    {
        get
        {
            return hideGUI || (infoZoomActive && !infoZoomAllowInteraction);
        }
    }

    bool infoBlurred;

    public Rect zoomPictureBox;

    #region game tutorial

    public Texture2D WASD;
    public Texture2D tapMove;
    public Texture2D gamepadControls;
    internal bool showMoveHint;
    #endregion
    #region credits
    public CreditSection[] credits;

    internal bool showCredits;
    #endregion
    #endregion

    /// <summary>
    /// Bottom-left square 64 scaled units wide, 10 units in from the left, ending 10 units above
    /// the bottom. Example at scale 1 on 1080 pixels: (10, 1006, 64, 64).
    /// </summary>
    public Rect GetShopGUIRect()
    {
        return new Rect(10 * XGUI.gscale, Screen.height - 74 * XGUI.gscale, 64 * XGUI.gscale, 64 * XGUI.gscale);
    }

    /// <summary>
    /// Bottom panel containers are placed relative to the screen's centre in x, with y measured up
    /// from the bottom: y becomes height - (y + h). Example: y 10, h 60 on 1080 gives 1010. The
    /// shop bar offset is then added. The background stretches from the gold container's left edge
    /// to the resource container's right edge.
    /// </summary>
    public void DrawBottomPanelBackground()
    {
        if (!Shop.instance)
        {
            return;
        }

        Rect goldContainer = XGUI.GScale(goldContainerRect);
        goldContainer.x += Screen.width / 2f;
        goldContainer.y = Screen.height - (goldContainer.y + goldContainer.height);

        goldContainer.y += Shop.instance.GetShopBarOffset();

        Rect resourceContainer = XGUI.GScale(resourceContainerRect);
        resourceContainer.x += Screen.width / 2f;
        resourceContainer.y = Screen.height - (goldContainer.y + goldContainer.height);
        goldContainer.y += Shop.instance.GetShopBarOffset();

        goldContainer.width = (resourceContainer.x + resourceContainer.width) - goldContainer.x;

        GUI.Label(goldContainer, string.Empty, GUI.skin.GetStyle("gold/diamond/shop bg"));
    }

    /// <summary>
    /// Draws the gold icon and amount inside the bottom container. For 0.75 s after gold changes,
    /// everything scales by 1 + 0.25 sin(4t) around the container's centre, peaking near 1.25 at
    /// about 0.39 s. GUI.matrix is restored at the end.
    /// </summary>
    public void DrawGold()
    {
        if (hideGold)
        {
            GUI.color = new Color(1, 1, 1, 0.2f);
        }
        else
        {
            GUI.color = Color.white;
        }

        Matrix4x4 oldM = GUI.matrix;

        Rect goldContainer = XGUI.GScale(goldContainerRect);
        goldContainer.x += Screen.width / 2f;
        goldContainer.y = Screen.height - (goldContainer.y + goldContainer.height);

        goldContainer.y += Shop.instance.GetShopBarOffset();

        Vector2 scaleMiddle = goldContainer.center;
        if (NetworkManager.time - Level.instance.goldChangeTime < 0.75f)
        {
            float s = 1f + 0.25f * Mathf.Sin((NetworkManager.time - Level.instance.goldChangeTime) * 4f);
            GUIUtility.ScaleAroundPivot(new Vector2(s, s), scaleMiddle);
        }

        Rect goldRect = XGUI.GScale(goldIconRect);
        goldRect.height = goldRect.width * goldIcon.height / goldIcon.width;
        goldRect.x += goldContainer.x;
        goldRect.y += goldContainer.y;

        if (!Level.instance)
        {
            GUI.DrawTexture(goldRect, goldIcon);
            return;
        }

        GUI.DrawTexture(goldRect, goldIcon);

        GUIStyle style = GUI.skin.GetStyle("left aligned counter");

        goldRect = XGUI.GScale(goldLabelRect);
        goldRect.x += goldContainer.x;
        goldRect.y += goldContainer.y;

        if (Level.instance)
        {
            var labelShadowColour = textShadowColour;
            if (hideGold)
            {
                labelShadowColour.a = 0.2f;
            }
            GUI.color = labelShadowColour;
            Rect shadowRect = goldRect;
            // A copy in the shadow colour, 3 pixels lower, is drawn first so the main label sits
            // on top of it.
            shadowRect.y += 3f;
            GUI.Label(shadowRect, Level.instance.strGold, style);

            var fcol = goldLabelColour;
            if (hideGold)
            {
                fcol.a = 0.2f;
            }
            GUI.color = fcol;
            GUI.Label(goldRect, Level.instance.strGold, style);
        }

        GUI.matrix = oldM;
    }

    /// <summary>
    /// Scaled icon position passed through XGUI.FlipX, computed from the icon rect alone without
    /// the container's offset.
    /// </summary>
    public Vector2 GetGoldGUIPosition()
    {
        Rect goldRect = XGUI.GScale(goldIconRect);
        goldRect.height = goldRect.width * goldIcon.height / goldIcon.width;

        goldRect = XGUI.FlipX(goldRect);

        return new Vector2(goldRect.x, goldRect.y);
    }

    public Vector2 GetResourceGUIPosition()
    {
        Rect resourceRect = XGUI.GScale(resourceIconRect);
        resourceRect.height = resourceRect.width * resourceBGIcon.height / resourceBGIcon.width;

        resourceRect = XGUI.FlipX(resourceRect);

        return new Vector2(resourceRect.x, resourceRect.y);
    }

    public void DrawResources()
    {
        DrawResources(false);
    }

    /// <summary>
    /// Same layout and pulse as DrawGold, timed from the last resource collection, using a
    /// right-aligned counter and resourceColor for the label.
    /// </summary>
    public void DrawResources(bool researching)
    {
        if (hideResources)
        {
            GUI.color = new Color(1, 1, 1, 0.2f);
        }
        else
        {
            GUI.color = Color.white;
        }

        Matrix4x4 oldM = GUI.matrix;

        Rect resourceContainer = XGUI.GScale(resourceContainerRect);
        resourceContainer.x += Screen.width / 2f;
        resourceContainer.y = Screen.height - (resourceContainer.y + resourceContainer.height);

        resourceContainer.y += Shop.instance.GetShopBarOffset();

        if (NetworkManager.time - ResearchResourceManager.instance.lastCollectedTime < 0.75f)
        {
            float s = 1f + 0.25f * Mathf.Sin((NetworkManager.time - ResearchResourceManager.instance.lastCollectedTime) * 4f);
            GUIUtility.ScaleAroundPivot(new Vector2(s, s), resourceContainer.center);
        }

        Rect resourceRect = XGUI.GScale(resourceIconRect);
        resourceRect.height = resourceRect.width * resourceBGIcon.height / resourceBGIcon.width;
        resourceRect.x += resourceContainer.x;
        resourceRect.y += resourceContainer.y;

        GUI.DrawTexture(resourceRect, resourceBGIcon);

        if (!Level.instance)
        {
            return;
        }

        GUIStyle style = GUI.skin.GetStyle("right aligned counter");

        resourceRect = XGUI.GScale(resourceLabelRect);
        resourceRect.x += resourceContainer.x;
        resourceRect.y += resourceContainer.y;

        Color outlineCol = textShadowColour;
        if (hideResources)
        {
            outlineCol.a = 0.2f;
        }
        GUI.color = outlineCol;
        Rect shadowRect = resourceRect;
        shadowRect.y += 3f;
        GUI.Label(shadowRect, ResearchResourceManager.instance.resourceStr, style);

        outlineCol = resourceColor;
        if (hideResources)
        {
            outlineCol.a = 0.2f;
        }
        GUI.color = outlineCol;

        GUI.Label(resourceRect, ResearchResourceManager.instance.resourceStr, style);

        GUI.color = Color.white;
        GUI.matrix = oldM;

        // When resources are hidden, GUI.color is left at 20% alpha for whatever OnGUI draws next.
        if (hideResources)
        {
            GUI.color = new Color(1, 1, 1, 0.2f);
        }
    }

    /// <summary>
    /// Enables the endless counter, queues a refresh and shows the counter unless the GUI is
    /// hidden. EnableWaveGUI does the same for normal waves.
    /// </summary>
    public void EnableEndlessWaveGUI()
    {
        endlessWaveGUIEnabled = true;
        UpdateWaveGUI();
        if (NNWaveCounter.instance)
        {
            if (!hideGUI)
            {
                NNWaveCounter.instance.Show();
            }
        }
    }

    public void EnableWaveGUI()
    {
        waveGUIEnabled = true;
        UpdateWaveGUI();
        if (NNWaveCounter.instance)
        {
            if (!hideGUI)
            {
                NNWaveCounter.instance.Show();
            }
        }
    }

    /// <summary>
    /// Turns off only the normal wave counter flag and hides the counter; the endless flag is
    /// unchanged.
    /// </summary>
    public void DisableWaveGUI()
    {
        waveGUIEnabled = false;
        if (NNWaveCounter.instance)
        {
            NNWaveCounter.instance.Hide();
        }
    }

    /// <summary>
    /// Set once the counter has received its maximum wave count. It is never cleared here, so Setup
    /// runs once per manager.
    /// </summary>
    private bool waveUISetup;

    /// <summary>
    /// Unlike DoUpdateWaveGUI, which picks one mode, both incoming-wave displays can draw in the
    /// same frame when both generators are active.
    /// </summary>
    private void DrawWaveInterface()
    {
        if (endlessWaveGUIEnabled && EndlessWaveGenerator.instance && EndlessWaveGenerator.instance.initialised)
        {
            if (!hideHealthBars)
            {
                EndlessWaveGenerator.instance.IncomingWaveGUI();
            }
        }

        if (waveGUIEnabled && WaveGenerator.instance && WaveGenerator.instance.IsSpawning())
        {
            if (!hideHealthBars)
            {
                WaveGenerator.instance.IncomingWaveGUI();
            }
        }
    }

    #region shop GUI

    /// <summary>
    /// 64-unit square centred horizontally, ending 5 units above the screen bottom.
    /// </summary>
    public Rect GetSiegeGUIRect()
    {
        return new Rect(Screen.width / 2 - (XGUI.gscale * 32f), Screen.height - (XGUI.gscale * 69f), XGUI.gscale * 64, XGUI.gscale * 64f);
    }

    /// <summary>
    /// A transform points the tutorial arrow at it; null hides the arrow.
    /// </summary>
    public void Highlight(Transform t)
    {
        if (t)
        {
            TutorialArrow.instance.target = t;
            TutorialArrow.instance.Enable();
        }
        else
        {
            TutorialArrow.instance.Disable();
        }
    }

    #endregion
    #region countdown

    public void SetCountdown(string title)
    {
        countdownTitle = title;
        countdownActive = true;
    }

    public void HideCountdown()
    {
        countdownActive = false;
    }

    /// <summary>
    /// The countdown text stays on screen until HideCountdown.
    /// </summary>
    public void DrawCountdown()
    {
        if (countdownActive)
        {
            GUI.color = Color.white;
            var coPos = XGUI.GScale(countDownPosition);
            var countdownStyle = GUI.skin.GetStyle("countdown message text");
            GUI.Label(coPos, countdownTitle, countdownStyle);
        }
    }

    #endregion
    #region help message

    /// <summary>
    /// Shows the message after timer seconds. WaitForSeconds uses scaled time, and when delayed
    /// show and hide calls overlap, whichever finishes last decides visibility.
    /// </summary>
    public void SetHelpMessage(string message, float timer)
    {
        StartCoroutine(SetHelpMessageCoroutine(message, timer));
    }

    IEnumerator SetHelpMessageCoroutine(string message, float timer)
    {
        yield return new WaitForSeconds(timer);
        SetHelpMessage(message);
    }

    public void SetHelpMessage(string message)
    {
        helpMessage = message;
        helpMessageActive = true;
    }

    public void HideHelpMessage(float timer)
    {
        StartCoroutine(HideHelpMessageCoroutine(timer));
    }

    IEnumerator HideHelpMessageCoroutine(float timer)
    {
        yield return new WaitForSeconds(timer);

        HideHelpMessage();
    }

    public void HideHelpMessage()
    {
        helpMessageActive = false;
    }

    public void DrawHelpMessage()
    {
        if (helpMessageActive)
        {
            GUI.color = Color.white;
            var coPos = XGUI.GScale(helpMessagePosition);
            var helpStyle = GUI.skin.GetStyle("help message text");
            GUI.Label(coPos, helpMessage, helpStyle);
        }
    }

    #endregion
    #region button aftertouch

    public void DrawRadar()
    {
        if (Radar.instance.enabled)
        {
            Radar.instance.DrawRadar();
        }
    }

    /// <summary>
    /// Copies the anchor's position when called, so the effect stays where it began even if the
    /// transform moves.
    /// </summary>
    public void ShowGUIButtonAftertouch(Transform anchor, Vector3 offset, Texture tex, Rect guiPos)
    {
        ButtonAftertouch at = new ButtonAftertouch();
        at.anchor = anchor.position + offset;
        at.tex = tex;
        at.guiPos = guiPos;
        at.start = NetworkManager.time;
        aftertouches.Add(at);
    }

    /// <summary>
    /// Each live effect is placed by projecting its world anchor to a GUI rect, shifted by the
    /// scaled offset and scaled around its centre by the curve for its age. Effects older than the
    /// curve's last key are skipped and gathered in a separate list instead of being removed inside
    /// the loop.
    /// </summary>
    private void DrawAftertouches()
    {
        if (aftertouches.Count > 0)
        {
            GUIStyle s = GUI.skin.GetStyle("fuzzy button");
            List<ButtonAftertouch> removes = new List<ButtonAftertouch>();
            float maxTime = buttonAftertouchScaleCurve.keys[buttonAftertouchScaleCurve.length - 1].time;
            for (int i = 0; i < aftertouches.Count; i++)
            {
                ButtonAftertouch at = aftertouches[i];
                float age = NetworkManager.time - at.start;
                if (age > maxTime)
                {
                    removes.Add(at);
                    continue;
                }

                Matrix4x4 oldMat = GUI.matrix;

                float s2 = buttonAftertouchScaleCurve.Evaluate(age);

                Rect sPos = McTools.WorldToGUIRect(at.anchor, (int)(at.guiPos.width * XGUI.gscale), (int)(at.guiPos.height * XGUI.gscale), AnchorPosition.Center);
                sPos.x += at.guiPos.x * XGUI.gscale;
                sPos.y += at.guiPos.y * XGUI.gscale;
                GUIUtility.ScaleAroundPivot(new Vector2(s2, s2), sPos.center);

                GUI.Label(sPos, at.tex, s);

                GUI.matrix = oldMat;
            }
        }
    }

    #endregion
    #region info buttons

    /// <summary>
    /// The short overloads fill in a zero offset, a zoom distance of 5 and an empty description or
    /// no picture, then forward to the full version.
    /// </summary>
    public InfoButton AddInfoButton(Transform t, Texture2D pic)
    {
        return AddInfoButton(t, Vector3.zero, pic);
    }

    public InfoButton AddInfoButton(Transform t, Texture2D pic, float zoomDistance)
    {
        return AddInfoButton(t, Vector3.zero, string.Empty, zoomDistance, pic);
    }

    public InfoButton AddInfoButton(Transform t, Vector3 offset, Texture2D pic)
    {
        return AddInfoButton(t, offset, string.Empty, 5f, pic);
    }

    public InfoButton AddInfoButton(Transform t, Vector3 offset, Texture2D pic, float zoomDistance)
    {
        return AddInfoButton(t, offset, string.Empty, zoomDistance, pic);
    }

    public InfoButton AddInfoButton(Transform t, string desc)
    {
        return AddInfoButton(t, Vector3.zero, desc);
    }

    public InfoButton AddInfoButton(Transform t, string desc, float zoomDistance)
    {
        return AddInfoButton(t, Vector3.zero, desc, zoomDistance);
    }

    public InfoButton AddInfoButton(Transform t, Vector3 offset, string desc)
    {
        return AddInfoButton(t, offset, desc, 5f);
    }

    public InfoButton AddInfoButton(Transform t, Vector3 offset, string desc, float zoomDistance)
    {
        return AddInfoButton(t, offset, desc, zoomDistance, null);
    }

    /// <summary>
    /// Queues a new info button only when the transform exists and its GameObject is active, and
    /// returns null otherwise, so callers must check the result. A description key is localised,
    /// and null stays null so DrawZoomInfo falls back to other placement.
    /// </summary>
    public InfoButton AddInfoButton(Transform t, Vector3 offset, string desc, float zoomDistance, Texture2D picture, bool useRotation = false, Transform closeTransform = null, bool slowtime = true)
    {
        if (t && t.gameObject.activeSelf)
        {
            InfoButton ib = new InfoButton();
            ib.transform = t;

            if (desc != null)
            {
                ib.description = Localization.instance.Get(desc);
            }
            else
            {
                ib.description = null;
            }

            ib.picture = picture;
            ib.offset = offset;
            ib.createdTime = Time.realtimeSinceStartup;
            ib.zoomDistance = zoomDistance;
            ib.useRotation = useRotation;
            ib.closeTransform = closeTransform;
            ib.slowTime = slowtime;

            infoButtons.Add(ib);
            return ib;
        }

        return null;
    }

    #endregion

    /// <summary>
    /// Shows the keyboard image for mouse input and the gamepad image for any other input, centred.
    /// Scale is 1 on screens above 90 dpi and 0.5 otherwise, before GUI scaling. Example: a 512x256
    /// image at 72 dpi starts as 256x128.
    /// </summary>
    public void DrawMoveHint()
    {
        GUI.color = Color.white;
        Texture2D controlsImage;
        if (XInput.inputType == XInput.InputType.MOUSE)
        {
            controlsImage = WASD;
        }
        else
        {
            controlsImage = gamepadControls;
        }

        var guiScale = 0.7f;

        if (Screen.dpi > 90)
        {
            guiScale = 1f;
        }
        else
        {
            guiScale = 0.5f;
        }

        var hintPos = XGUI.GScale(new Rect(0, 0, controlsImage.width * guiScale, controlsImage.height * guiScale));

        hintPos.x = (Screen.width * 0.5f) - hintPos.width * 0.5f;
        hintPos.y = (Screen.height * 0.5f) - hintPos.height * 0.5f;

        GUI.DrawTexture(hintPos, controlsImage);
    }

    #endregion
    #region credits
    /// <summary>
    /// Leaves the credits page and stops its music, which the CREDITS button started.
    /// </summary>
    public void HideCredits()
    {
        showCredits = false;
        Muzak.instance.StopCreditsMusic();
    }

    /// <summary>
    /// A credits block: a title and its names, listed one per line or joined on one wrapped line.
    /// </summary>
    [System.Serializable]
    public class CreditSection
    {
        public string sectionTitle;
        public string[] names;
        public bool oneLine;
    }

    /// <summary>
    /// Lays the sections out in two columns 522 scaled units apart, even indices on the left. The
    /// back button is centred on the title strip.
    /// </summary>
    public void DrawCredits()
    {
        Rect titlePos = new Rect((Screen.width / 2f) - ((256) * XGUI.gscale), 64 * XGUI.gscale, 502 * XGUI.gscale, 32 * XGUI.gscale);

        Rect backButton = XGUI.GScale(menuLabelRect);
        backButton.center = titlePos.center;

        if (XGUI.Button(
                backButton,
                Localization.instance.Get("BACK"),
                GUI.skin.GetStyle("pause menu button"),
                GUI.skin.GetStyle("pause menu button highlight"),
                0))
        {
            ClickSound();
            HideCredits();
        }

        titlePos.y += backButton.height * 2;

        titlePos.x -= (256 * XGUI.gscale);
        Rect sectionNamePos = titlePos;
        sectionNamePos.height = 16 * XGUI.gscale;

        Rect sectionButtonL = titlePos;
        Rect sectionNameL = sectionNamePos;
        Rect sectionButtonR = titlePos;
        Rect sectionNameR = sectionNamePos;
        sectionButtonR.x += (522 * XGUI.gscale);
        sectionNameR.x += (522 * XGUI.gscale);

        GUIStyle sectionTitleStyle = GUI.skin.GetStyle("credits title");
        GUIStyle sectionStyle = GUI.skin.GetStyle("credits");

        for (int i = 0; i < credits.Length; i++)
        {
            if (i % 2 == 0)
            {
                titlePos = sectionButtonL;
                sectionNamePos = sectionNameL;
            }
            else
            {
                titlePos = sectionButtonR;
                sectionNamePos = sectionNameR;
            }

            GUI.Label(titlePos, credits[i].sectionTitle, sectionTitleStyle);
            titlePos.y += titlePos.height;
            sectionNamePos.y += titlePos.height;

            // One-line sections join the names with ", " and size the label with the style's
            // wrapped height, split half above and half below.
            if (credits[i].oneLine)
            {
                string s = string.Empty;
                for (int j = 0; j < credits[i].names.Length; j++)
                {
                    if (s != string.Empty)
                    {
                        s += ", ";
                    }
                    s += credits[i].names[j];
                }

                var gc = new GUIContent(s);
                float height = sectionStyle.CalcHeight(gc, sectionNamePos.width);

                sectionNamePos.y += height / 2f;
                GUI.Label(sectionNamePos, s, sectionStyle);
                titlePos.y += height;
                sectionNamePos.y += height / 2f;
            }
            else
            {
                sectionNamePos.y += sectionNamePos.height / 2f;
                titlePos.y += sectionNamePos.height / 2f;
                for (int j = 0; j < credits[i].names.Length; j++)
                {
                    GUI.Label(sectionNamePos, credits[i].names[j], sectionStyle);
                    titlePos.y += sectionNamePos.height;
                    sectionNamePos.y += sectionNamePos.height;
                }
            }

            // After each right-hand section, both columns move to below the taller of the pair
            // plus two title heights, so the next row starts level.
            if (i % 2 == 1)
            {
                sectionButtonR.y = titlePos.y;
                sectionNameR.y = titlePos.y;
                float new_y = Mathf.Max(sectionButtonL.y, sectionButtonR.y) + (titlePos.height * 2);
                sectionButtonL.y = new_y;
                sectionButtonR.y = new_y;
                sectionNameL.y = new_y;
                sectionNameR.y = new_y;
            }
            else
            {
                sectionButtonL.y = titlePos.y;
                sectionNameL.y = titlePos.y;
            }
        }
    }
    #endregion
}
