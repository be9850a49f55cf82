using System;
using System.Collections.Generic;

using UnityEngine;

// handles the game mode (i.e. what panel to display at the moment)
public class NNManager : MonoBehaviour {

	public static NNManager instance = null;

	// panels to check against!
	private List<NNPanel> allPanels;

	// use .SetMode()
	public NNMODE mode;

	internal NNMODE lastMode;

	public List<NNMODE> modeHistory = new List<NNMODE>();

	internal bool fixedMode;
	
	public delegate void ModeChangeEvent(NNMODE mode);

	public event ModeChangeEvent onModeChange;

	// these are set from outside and should from then on be guaranteed.
	// others are lower case

	internal	string	loggedInName;
	internal	bool	isGuest;
	internal	string	diamondCode;
	internal	string	redeemedCode;
	public 		int 	highestLevelUnlocked;
	public		bool	specialisationAvailable;
	public		bool	achievementAvailable;
	public		bool	researchAvailable;
	public 		bool 	isOnline;

	
	public static bool hideRadar;

	void Awake() {	
		if(Application.isPlaying) {
			instance = this;
			var p = transform;
			while(p.parent) p = p.parent;
			// Walks up to the scene root because DontDestroyOnLoad only works on root objects; the
			// whole interface tree survives scene loads.
			DontDestroyOnLoad(p);
			// Inactive panels are included, so panels hidden at startup still get switched by
			// SetMode.
			allPanels 	= new List<NNPanel>(GetComponentsInChildren<NNPanel>(true));
		}
	}

	// changes the mode
	private void DoSetMode(NNMODE _mode, bool clearHistory = false, bool logHistory = true) {
		// While fixedMode is set every mode change, including Back, is ignored and history is not
		// touched.
		if(fixedMode) return;

		if(clearHistory) modeHistory.Clear();

		// The mode being left is recorded, not the new one, so Back returns to it.
		if(logHistory) modeHistory.Add(mode);

		lastMode = mode;

		mode = _mode;

		// change the panels that are shown
		allPanels.ForEach(p => {
			// A panel listed for the new mode is shown, every other panel is hidden; a panel with
			// an empty showModes list is always hidden.
			if(p.showModes.Contains(mode)) p.Show();
			else p.Hide();
		});

		// invoke the change event
		if(onModeChange != null) onModeChange(mode);
	}

	public void SetMode(NNMODE _mode) {
		DoSetMode(_mode);
	}

	public void SetMode(string _mode) {
		try {
			// Parsing ignores case, so "menu" and "MENU" select the same mode; unknown names only
			// log an error and leave the mode unchanged.
			DoSetMode((NNMODE)System.Enum.Parse(typeof(NNMODE), _mode, true));
		} catch {
			Debug.LogError(_mode + " doesn't exist");
		}
	}

	/// <summary>
	/// Pops the last entry and switches without logging, so repeated Back calls walk further back
	/// instead of bouncing between two modes. Does nothing on empty history.
	/// </summary>
	public void Back() {
		// just go back to  the last in the mode history
		if(modeHistory.Count > 0 && !fixedMode) {
			var prevMode = modeHistory[modeHistory.Count-1];
			modeHistory.RemoveAt(modeHistory.Count-1);
			DoSetMode(prevMode, logHistory: false);
		}
	}

	public void OnLogin(string name, bool guest, string dc, string rc) {
		loggedInName = name;
		diamondCode = dc;
		redeemedCode = rc;
		isGuest = guest;
		NNTitle.instance.OnLogin(name);
	}

	public void OnLogout() {
		NNTitle.instance.OnLogout();
		NNChat.instance.SetLoggedIn(false);
		NNChat.instance.SetCoop(false);
	}

	public void SetBlueprintsUnlocked(int bp) {

	}

	public void SetHighestLevelUnlocked(int level) {
		highestLevelUnlocked = level;
	}

	/// <summary>
	/// Achievements need at least four completed levels; specialisation and research need one.
	/// </summary>
	public void SetTotalLevelsCompleted(int amount) {
		specialisationAvailable = amount > 0;
		achievementAvailable = amount >= 4;
		researchAvailable = amount > 0;
	}

	public void SetOnline(bool b) {
		isOnline = b;
	}
}
