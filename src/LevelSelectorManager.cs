/*
 * Runs the level-select scene. Awake publishes the singleton and persists the last played level.
 * LevelSelector instances register by stage name. Start unlocks each stage's difficulties from
 * campaign progress, starts the scene, places the player at the exit of the last played level and,
 * after a win, runs PostWinProcess to animate what was unlocked. StartLevel clears the zoom view
 * and loads through CampaignMap. PostWinProcess resets the last-level fields on LevelManager so
 * the reveal is not replayed.
 */
using UnityEngine;
using LevelType = LevelSpecifics.LevelType;
using System.Collections;
using System.Collections.Generic;

public class LevelSelectorManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake; the most recent manager to wake replaces it.
    /// </summary>
    public static LevelSelectorManager instance;

    /// <summary>
    /// Keyed by stage name. A second selector with the same name replaces the first.
    /// </summary>
    private IDictionary<string, LevelSelector> levelSelectors = new Dictionary<string, LevelSelector>();

    // Use this for initialization
    void Awake () {
        instance = this;

        // After a level, lastLevel is set and saved. On a fresh start it is empty and restored
        // from the saved key, with null as the default.
        if (string.IsNullOrEmpty(LevelManager.instance.lastLevel)) {
            LevelManager.instance.lastLevel = XPlayerPrefs.GetString("_LevelSelectorLast", null);
        } else {
            XPlayerPrefs.SetString("_LevelSelectorLast", LevelManager.instance.lastLevel);
        }

        GameGUIManager.instance.Highlight(null);

        NNSettingsButton.instance.Show();
	}

	public void AddSelector(LevelSelector ls)
	{
		levelSelectors[ls.stageName] = ls;
	}

    private LevelSelector GetSelector(CampaignMap.LevelPin pin) {
        // Looks up by the pin's levelName while AddSelector keys by stageName, so a hit needs the
        // stage name to equal the pin's level name.
        if (levelSelectors.ContainsKey(pin.levelName)) {
            return levelSelectors[pin.levelName];
        }
        return null;
    }

	void Start () {
        // Unlock cascade: an unlocked stage opens NORMAL. Once NORMAL is completed and a challenge
        // name exists, CHALLENGE opens with its saved screenshot. Once the challenge is completed
        // and a nightmare name exists, NIGHTMARE opens the same way.
        foreach (KeyValuePair<string,LevelSelector> kvp in levelSelectors) {
            LevelSelector selector = kvp.Value;
            CampaignMap.LevelPin pin = selector.pin;
            if (CampaignMap.instance.IsLevelUnlocked(pin)) {
                selector.ImmediateUnlock(LevelType.NORMAL);
                if (CampaignMap.instance.IsLevelCompleted(pin)) {
                    selector.Completed(LevelType.NORMAL);
                    if (!string.IsNullOrEmpty(pin.challengeLevelName)) {
                        selector.ImmediateUnlock(LevelType.CHALLENGE);
                        Texture2D tex = LevelPersistence.GetScreenshot(pin.levelName, LevelType.CHALLENGE);
                        if (tex != null) {
                            selector.SetScreenshot(LevelType.CHALLENGE, tex);
                        }
                        if (CampaignMap.instance.IsLevelChallengeCompleted(pin)) {
                            selector.Completed(LevelType.CHALLENGE);
                            if (!string.IsNullOrEmpty(pin.nightmareLevelName)) {
                                selector.ImmediateUnlock(LevelType.NIGHTMARE);
                                tex = LevelPersistence.GetScreenshot(pin.levelName, LevelType.NIGHTMARE);
                                if (tex != null) {
                                    selector.SetScreenshot(LevelType.NIGHTMARE, tex);
                                }
                                if (CampaignMap.instance.IsLevelNightmareCompleted(pin)) {
                                    selector.Completed(LevelType.NIGHTMARE);
                                }
                            }
                        }
                    }
                }
            }
        }

        Level.instance.IntroStarted();
        Level.instance.StartLevel();
        if (!string.IsNullOrEmpty(LevelManager.instance.lastLevel)) {
            CampaignMap.LevelPin pin = CampaignMap.instance.FindLevel(LevelManager.instance.lastLevel);
            if (pin != null) {
                LevelSelector selector = GetSelector(pin);
                // The difficulty is worked out by which pin name equals lastLevel, falling back to
                // NORMAL.
                LevelType type = LevelType.NORMAL;
                if (pin.challengeLevelName == LevelManager.instance.lastLevel) {
                    type = LevelType.CHALLENGE;
                } else if (pin.nightmareLevelName == LevelManager.instance.lastLevel) {
                    type = LevelType.NIGHTMARE;
                }
                // The player is dropped 10 units above that difficulty's exit.
                Player.me.transform.position = selector.GetExit(type).position + Vector3.up * 10.0f;
                if (LevelManager.instance.lastLevelWin) {
                    StartCoroutine(PostWinProcess(selector, pin, type));
                } else {
                    // Without a win, the screenshot from the level is discarded.
                    LevelManager.instance.lastLevelScreenshot = null;
                }

            }
        }

        Player.me.thirdPerson.StopMoving();
        Player.me.thirdPerson.Mobilise();

        Player.me.invulnerable = true;
        // The flag is consumed here, so the backup flow runs once per request.
        if (LevelManager.instance.callForBackup) {
            StartCoroutine(CallForBackup());
            LevelManager.instance.callForBackup = false;
        }

	}

    private IEnumerator CallForBackup() {
        if (!NetworkManager.connected) {
            CampaignMap.instance.StartMultiplayerGameFromLevelSelector();
            // Waits only while both are false: either a connection or a joined room ends the wait.
            while (!NetworkManager.connected && PhotonNetwork.room == null) {
                yield return null;
            }
        }
        yield return new WaitForSeconds(0.5f);
        if (SteamManager.STEAM_ENABLED) {
            SteamManager.instance.CreateInviteDialogue();
        }
    }

    /// <summary>
    /// Animates the results of the win. For a first NORMAL completion, it relocks the unlocked
    /// stage and the challenge and unmarks completion, then re-marks it after one second. It then
    /// zooms to the challenge and plays its unlock, then the next stage's unlock. Each reveal takes
    /// about 1 s + 1 s + 1 s + 2 s inside AnimateUnlock. CHALLENGE follows the same pattern toward
    /// NIGHTMARE.
    /// </summary>
    private IEnumerator PostWinProcess(LevelSelector selector, CampaignMap.LevelPin pin, LevelType difficultyCompleted) {

        Texture2D screenshot = LevelManager.instance.lastLevelScreenshot;
        // The screenshot is taken out of LevelManager first so it is used only by this run.
        LevelManager.instance.lastLevelScreenshot = null;

        GameGUIManager.InfoButton but = null;

        if (difficultyCompleted == LevelType.NORMAL) {

            LevelSelector unlockedSelector = null;
            CampaignMap.LevelPin unlockedPin = null;

            if (LevelManager.instance.lastLevelFirstTimeCompleted) {
                unlockedPin = CampaignMap.instance.FindUnlockedLevel(pin);
                if (unlockedPin != null) {
                    unlockedSelector = GetSelector(unlockedPin);
                    unlockedSelector.Lock(LevelType.NORMAL);
                }

                // Clearing and then re-setting completion after a second makes the booster visibly
                // switch on.
                selector.NotCompleted(LevelType.NORMAL);

                if (!string.IsNullOrEmpty(pin.challengeLevelName)) {
                    selector.Lock(LevelType.CHALLENGE);
                }

                yield return new WaitForSeconds(1.0f);
                selector.Completed(LevelType.NORMAL);

                if (!string.IsNullOrEmpty(pin.challengeLevelName)) {
                    // open challenge choice
                    yield return new WaitForSeconds(1.0f);
                    but = selector.GetZoomInfo(LevelType.CHALLENGE);
                    GameGUIManager.instance.PressInfoButton(but);
                    yield return new WaitForSeconds(1.0f);
                    yield return StartCoroutine(selector.AnimateUnlock(LevelType.CHALLENGE));
                    
                }
            }

            // The new screenshot goes on the challenge slot on every NORMAL win. The zoom is
            // closed only if it still shows the button opened here and no next stage is waiting to
            // be revealed.
            if (!string.IsNullOrEmpty(pin.challengeLevelName)) {
                selector.SetScreenshot(LevelType.CHALLENGE, screenshot);
                if (LevelManager.instance.lastLevelFirstTimeCompleted && unlockedSelector == null) {
                    yield return new WaitForSeconds(1.0f);
                    if (GameGUIManager.instance.zoomButton == but) {
                        GameGUIManager.instance.CloseZoom(false);
                    }
                }
            }

            // Reveals the newly unlocked stage after the challenge sequence, closing the zoom only
            // if it was not changed meanwhile.
            if (LevelManager.instance.lastLevelFirstTimeCompleted && unlockedSelector != null) {
                yield return new WaitForSeconds(1.0f);
                but = unlockedSelector.GetZoomInfo(LevelType.NORMAL);
                GameGUIManager.instance.PressInfoButton(but, false, false, true);
                yield return new WaitForSeconds(1.0f);
                yield return StartCoroutine(unlockedSelector.AnimateUnlock(LevelType.NORMAL));
                yield return new WaitForSeconds(1.0f);
                if (GameGUIManager.instance.zoomButton == but) {
                    GameGUIManager.instance.CloseZoom(false);
                }
            }
        } else if (difficultyCompleted == LevelType.CHALLENGE) {
            if (LevelManager.instance.lastLevelFirstTimeCompleted) {
                selector.NotCompleted(LevelType.CHALLENGE);
                if (!string.IsNullOrEmpty(pin.nightmareLevelName)) {
                    selector.Lock(LevelType.NIGHTMARE);
                }

                yield return new WaitForSeconds(1.0f);
                selector.Completed(LevelType.CHALLENGE);

                if (!string.IsNullOrEmpty(pin.nightmareLevelName)) {
                    // open nightmare choice
                    yield return new WaitForSeconds(1.0f);
                    but = selector.GetZoomInfo(LevelType.NIGHTMARE);
                    GameGUIManager.instance.PressInfoButton(but);
                    yield return new WaitForSeconds(1.0f);
                    yield return StartCoroutine(selector.AnimateUnlock(LevelType.NIGHTMARE));
                    
                }
            }
            // The zoom is closed only if it still shows the nightmare button opened above;
            // otherwise it is left alone.
            if (!string.IsNullOrEmpty(pin.nightmareLevelName)) {
                selector.SetScreenshot(LevelType.NIGHTMARE, screenshot);
                if (LevelManager.instance.lastLevelFirstTimeCompleted) {
                    yield return new WaitForSeconds(1.0f);
                    if (GameGUIManager.instance.zoomButton == but) {
                        GameGUIManager.instance.CloseZoom(false);
                    }
                }
            }
        } else if (difficultyCompleted == LevelType.NIGHTMARE) {
            // Nightmare wins only replay the booster switching on.
            selector.NotCompleted(LevelType.NIGHTMARE);
            yield return new WaitForSeconds(1.0f);
            selector.Completed(LevelType.NIGHTMARE);
        }
        
        // Clearing these fields stops the next Start from placing the player or replaying this
        // sequence.
        LevelManager.instance.lastLevelFirstTimeCompleted = false;
        LevelManager.instance.lastLevel = null;
        LevelManager.instance.lastLevelWin = false;
    }
    
    public void StartLevel(LevelSelector sel, LevelType diff) {
        // The zoom view is cleared before the load begins.
        GameGUIManager.instance.ClearZoomForLevelLoad();
        CampaignMap.instance.LoadLevel(sel.pin.name, diff);
    }
}
