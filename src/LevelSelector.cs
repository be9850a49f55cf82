/*
 * Owns the launchers of one stage, stored by difficulty index (the LevelType cast to int), and
 * shows, locks or unlocks them. LaunchLevel.Register fills the array. Start hides all launchers
 * and registers with LevelSelectorManager when a campaign pin exists, and the manager then calls
 * ImmediateUnlock, Completed and the unlock animations. Boosters mark completed difficulties, and
 * info buttons are created lazily for zoom views.
 */
using UnityEngine;
using LevelType = LevelSpecifics.LevelType;
using System.Collections;

public class LevelSelector : MonoBehaviour {

    public string stageName;

    private Booster[] boosters;

    /// <summary>
    /// Indexed by difficulty with three slots, and filled on first use in GetZoomInfo.
    /// </summary>
    private GameGUIManager.InfoButton[] buttons = new GameGUIManager.InfoButton[3];

    /// <summary>
    /// Starts with one slot and grows in Register to fit the largest type registered.
    /// </summary>
    private LaunchLevel[] levels = new LaunchLevel[1];

    internal CampaignMap.LevelPin pin;

    private void Awake() {
        // Sized from levels as it is now. Register does not resize it later, so Completed and
        // NotCompleted check its length before indexing.
        boosters = new Booster[levels.Length];
        for (int i = 0; i < levels.Length; i++) {
            boosters[i] = levels[i].gameObject.GetComponentInChildren<Booster>();
            if (boosters[i]) {
                boosters[i].boostEnabled = false;
            }
        }
    }

	// Use this for initialization
	void Start () {
		
        // Every launcher starts hidden, and screenshots above index 0 are hidden too. Unlocking
        // shows them again.
        for (int i = 0; i < levels.Length; i++) {
            LaunchLevel launcher = levels[i];
            launcher.gameObject.SetActive(false);
            if (i > 0) {
                launcher.screenshot.gameObject.SetActive(false);
            }
        }

        pin = CampaignMap.instance.FindLevel(stageName);
        // Only stages found on the campaign map are added to the manager, so others never get
        // unlocked.
        if (pin == null) {
            Debug.LogWarning("NULL pin for level selector: "+stageName+" (ob: "+this+")");
        } else {
            LevelSelectorManager.instance.AddSelector(this);
        }
        // Invoke calls by method name, so renaming ShowBackButton would silently stop it.
        Invoke("ShowBackButton", 1.0f);
	}

    private void ShowBackButton() {
        NNBack.instance.Show();
        // Clearing first leaves this handler as the only back action.
        NNBack.instance.ClearCallbacks();
        NNBack.instance.backAction += HandlebackAction;
    }

    private void HandlebackAction() {
        if (NetworkManager.connected) {
            NetworkManager.instance.Disconnect();
        }
        LevelManager.instance.LoadIntro();
    }

    public void StartLevel(LevelType levelType) {
        NNBack.instance.Hide();
        switch (levelType) {
            case LevelType.NORMAL:
                StartLevelNormal();
                break;
            case LevelType.CHALLENGE:
                StartLevelChallenge();
                break;
            case LevelType.NIGHTMARE:
                StartLevelNightmare();
                break;
        }
    }

    public void StartLevelNormal() {
        LevelSelectorManager.instance.StartLevel(this, LevelType.NORMAL);
    }

    private void StartLevelChallenge() {
        LevelSelectorManager.instance.StartLevel(this, LevelType.CHALLENGE);
    }

    private void StartLevelNightmare() {
        LevelSelectorManager.instance.StartLevel(this, LevelType.NIGHTMARE);
    }

    public int GetIndex(LevelType difficulty) {
        // Every array here is indexed by this integer value of the enum.
        return (int)difficulty;
    }

    public Transform GetExit(LevelType type) {
        int difficulty = GetIndex(type);
        return levels[difficulty].exit.transform;
    }

    public void Lock(LevelType type) {
        int difficulty = GetIndex(type);
        levels[difficulty].padlock.gameObject.SetActive(true);
    }

    public void Completed(LevelType type) {
        int difficulty = GetIndex(type);
        // A missing booster or an index beyond the array is skipped.
        if (boosters.Length > difficulty && boosters[difficulty]) {
            boosters[difficulty].boostEnabled = true;
        }
    }

    public void NotCompleted(LevelType type) {
        int difficulty = GetIndex(type);
        if (boosters.Length > difficulty && boosters[difficulty]) {
            boosters[difficulty].boostEnabled = false;
        }
    }

    public void ImmediateUnlock(LevelType type) {
        int difficulty = GetIndex(type);
        // For example, unlocking CHALLENGE when only one launcher is registered gives an index of
        // at least 1 and length 1, so it logs and returns.
        if (levels.Length <= difficulty) {
            Debug.LogError("Tried to unlock difficulty '"+difficulty+"' on "+stageName+" but no LaunchLevel registered");
            return;
        }
        LaunchLevel launcher = levels[difficulty];
        launcher.gameObject.SetActive(true);
        if (launcher.padlock) {
            launcher.padlock.gameObject.SetActive(false);
        } else {
            Debug.LogError("Tried to unlock difficulty '" + difficulty + "' on " + stageName + " but no lock found");
        }
        // The lowest index has no screenshot sign.
        if (difficulty > 0) {
            if (launcher.screenshot) {
                launcher.screenshot.gameObject.SetActive(true);
            } else {
                Debug.LogError("No screenshot found for '" + difficulty + "' on " + stageName + " (missing screenshot alongside LaunchLevel in the hierarchy)");
            }
        }
    }

    /// <summary>
    /// Plays the padlock animation, waits two seconds, then reveals the launcher and its screenshot
    /// and hides the padlock. Callers yield on this coroutine to chain steps.
    /// </summary>
    public IEnumerator AnimateUnlock(LevelType type) {
        int difficulty = GetIndex(type);
        levels[difficulty].padlock.Unlock();
        yield return new WaitForSeconds(2.0f);
        
        levels[difficulty].gameObject.SetActive(true);
        if (difficulty > 0) {
            levels[difficulty].screenshot.gameObject.SetActive(true);
        }
        levels[difficulty].padlock.gameObject.SetActive(false);

        yield break;
    }

    public void SetScreenshot(LevelType type, Texture2D tex) {
        int difficulty = GetIndex(type);
        if (levels[difficulty].screenshot) {
            levels[difficulty].screenshot.SetWorldTexture(tex);
        } else {
            Debug.LogError("something broken in there");
        }
    }

    public GameGUIManager.InfoButton GetZoomInfo(LevelType type) {
        int difficulty = GetIndex(type);
        // Created once per difficulty, anchored above the padlock, and kept from slowing time.
        if (buttons[difficulty] == null) {
            buttons[difficulty] = GameGUIManager.instance.AddInfoButton(levels[difficulty].padlock.transform, Vector3.up, (string)null);
            buttons[difficulty].slowTime = false;
        }
        return buttons[difficulty];
    }
	
	public void Register(LaunchLevel ll)
	{
		// Example: registering a type whose value is 2 into a length-1 array resizes it to 3.
		// Index 1 stays null until something registers there.
		if (levels.Length < (int)ll.type+1) {
			System.Array.Resize(ref levels, (int)ll.type+1);
		}
		
		levels[(int)ll.type] = ll;
	}
}
