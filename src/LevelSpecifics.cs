/*
 * Holds per-level settings and connects a scene to LevelPersistence. In the editor, Start copies
 * the names of the assigned stage and outro assets into string fields. In play, Start loads saved
 * progress under a key made from challengeName plus a suffix chosen by levelType, then sends
 * OnLoadLevelProgress to components on the same GameObject. OnEndLevel and OnGameOver save under
 * the matching key, sending OnSaveLevelProgress before each save. Keys are shared across types: a
 * normal level saves under challengeName, which a challenge level loads, and a challenge saves
 * "name CHALLENGE", which a nightmare level loads.
 */
using UnityEngine;
using System;


[ExecuteInEditMode]
public class LevelSpecifics : MonoBehaviour {

	
	#region singleton
	
	private static LevelSpecifics _instance;
	
	public static LevelSpecifics instance
	{
		get
		{
			// Found on first access when Awake has not set it, so the getter also works in edit
			// mode; it returns null when no LevelSpecifics is in the scene.
			if(_instance == null)
				_instance = GameObject.FindObjectOfType(typeof(LevelSpecifics)) as LevelSpecifics;
			return _instance;
		}
	}
	#endregion
	
	
	public bool testLevelIntro;
	public bool survival;
	
	[Comment("Delay between winning and the scoreboard coming in, leave at 0 for the default")]
	public float showScoreDelay;
	
	public enum LevelType
	{
		NORMAL,
		CHALLENGE,
		NIGHTMARE,
		SECRET,
		ARENA,
	}
	
	public LevelType levelType;
	
	public string challengeName;
	
	public UnityEngine.Object normalStage;
	
	public UnityEngine.Object outroScene;
	
	internal int survivalBonus = 20;
	
	public string outroSceneName = string.Empty;
	
	[Comment("Anything left in this level will be there next visit.")]
	public bool selfPersistence;
	
	public string leaderboardID = string.Empty;
	
	void Awake()
	{
		// Initialize Singleton
		if(Application.isPlaying)
		{
			// Registered only in play mode, so edit-mode access goes through the FindObjectOfType
			// lookup instead.
			_instance = this;
		}
	}
	
	void Start () {
		// ExecuteInEditMode makes Start run in the editor too; this branch overwrites
		// challengeName and outroSceneName from the assigned assets, so whenever a reference is
		// set those strings follow the asset names rather than manual edits.
		if (!Application.isPlaying)
		{
			if (normalStage)
			{
				challengeName = normalStage.name;
			}
			if (outroScene)
			{
				outroSceneName = outroScene.name;
			}
		}
		else
		{
			if (TutorialArrow.instance)
			{
				TutorialArrow.instance.Disable();
			}
			
			// Load keys per type, e.g. with challengeName "Mine": SECRET loads "Mine SECRET",
			// CHALLENGE loads "Mine", NIGHTMARE loads "Mine CHALLENGE" and ARENA loads "Mine
			// ARENA". The second argument is true only for self-persistent normal levels and
			// arenas.
			switch (levelType)
			{
				case LevelType.SECRET:
					if (!LevelPersistence.instance)
						Debug.LogError("Need a LevelPersistance object in the scene.");
					LevelPersistence.instance.LoadLevelProgress(challengeName + " SECRET", false);
					// DontRequireReceiver lets the message go unhandled without an error.
					SendMessage("OnLoadLevelProgress", challengeName + " SECRET", SendMessageOptions.DontRequireReceiver);
					break;
				case LevelType.CHALLENGE:
					if (!LevelPersistence.instance)
						Debug.LogError("Need a LevelPersistance object in the scene.");
					LevelPersistence.instance.LoadLevelProgress(challengeName, false);
					SendMessage("OnLoadLevelProgress", challengeName, SendMessageOptions.DontRequireReceiver);
					break;
				case LevelType.NIGHTMARE:
					if (!LevelPersistence.instance)
						Debug.LogError("Need a LevelPersistance object in the scene.");
					LevelPersistence.instance.LoadLevelProgress(challengeName + " CHALLENGE", false);
					SendMessage("OnLoadLevelProgress", challengeName + " CHALLENGE", SendMessageOptions.DontRequireReceiver);
					break;
					
				case LevelType.NORMAL:
					// A normal level without selfPersistence loads nothing.
					if (selfPersistence)
					{
						if (!LevelPersistence.instance)
							Debug.LogError("Need a LevelPersistance object in the scene.");
						LevelPersistence.instance.LoadLevelProgress(challengeName, true);
						SendMessage("OnLoadLevelProgress", challengeName, SendMessageOptions.DontRequireReceiver);
					}
					break;
				
				case LevelType.ARENA:
					// arena levels always start where they left off - they are always self persistent
					if (!LevelPersistence.instance)
						Debug.LogError("Need a LevelPersistance object in the scene.");
					LevelPersistence.instance.LoadLevelProgress(challengeName + " ARENA", true);
					SendMessage("OnLoadLevelProgress", challengeName + " ARENA", SendMessageOptions.DontRequireReceiver);
					break;
			}
		}
	}
	
	void OnEndLevel()
	{
		// The pin is looked up by the loaded scene name; with no pin, nothing is saved.
		CampaignMap.LevelPin lp = CampaignMap.instance.FindLevel(Application.loadedLevelName);
		
		if (lp == null)
		{
			Debug.LogError("No level pin found for " + Application.loadedLevelName);
			return;
		}
		
		
		switch (levelType)
		{
		case LevelType.NORMAL:
			
			if (LevelPersistence.instance)
			{
				// only save level progress if self persistent OR has a challenge to go to
				if (!string.IsNullOrEmpty(lp.challengeLevelName) || selfPersistence)
				{
					// Receivers get OnSaveLevelProgress before SaveLevelProgress is called.
					SendMessage("OnSaveLevelProgress", challengeName, SendMessageOptions.DontRequireReceiver);
					LevelPersistence.instance.SaveLevelProgress(challengeName);
				}
			}
			break;
		case LevelType.ARENA:
			
			if (LevelPersistence.instance)
			{
				// arena levels always save level progress - arena levels ARE self perstistent
				SendMessage("OnSaveLevelProgress", challengeName + " ARENA", SendMessageOptions.DontRequireReceiver);
				LevelPersistence.instance.SaveLevelProgress(challengeName + " ARENA");
			}
			break;
		case LevelType.CHALLENGE:
			// only save level progress if there is a nightmare version of this challenge
			if (LevelPersistence.instance && !string.IsNullOrEmpty(lp.nightmareLevelName))
			{
				SendMessage("OnSaveLevelProgress", challengeName + " CHALLENGE", SendMessageOptions.DontRequireReceiver);
				LevelPersistence.instance.SaveLevelProgress(challengeName + " CHALLENGE");
			}
			break;
		// Nightmare levels save nothing at level end, and neither do secret levels, which have no
		// case here.
		case LevelType.NIGHTMARE:
			break;
		}
	}
	
	
	/// <summary>
	/// Arena progress is saved on death as well as at level end, both times under "challengeName
	/// ARENA".
	/// </summary>
	public void OnGameOver ()
	{
		// arena levels save on player death
		if (levelType == LevelType.ARENA && LevelPersistence.instance)
		{
			// arena levels always save level progress - arena levels ARE self perstistent
			SendMessage("OnSaveLevelProgress", challengeName + " ARENA", SendMessageOptions.DontRequireReceiver);
			LevelPersistence.instance.SaveLevelProgress(challengeName + " ARENA");
		}
	}
}
