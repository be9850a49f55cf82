/*
 * Represents one difficulty variant of a stage. Awake finds its LevelSelector in the parents and
 * its padlock, exit and screenshot among its parent's immediate children, then registers with the
 * selector under its type. StartLevel hands the type to the selector. GetLeaderboardName maps the
 * type to the matching name on the stage's campaign pin.
 */
using UnityEngine;
using LevelType = LevelSpecifics.LevelType;

public class LaunchLevel : MonoBehaviour {
    
	private LevelSelector selector;
	
	internal ScreenShotSign screenshot;
	internal LevelPadlock padlock;
	internal LevelExit exit;
	
	public LevelType type;

	// Use this for initialization
	void Awake () {
		selector = McTools.GetComponentInParent<LevelSelector>(transform);
		// Searches only immediate children of the parent, so these objects must be siblings of
		// this launcher.
		screenshot = McTools.GetComponentInImmediateChildren<ScreenShotSign>(transform.parent);
		padlock = McTools.GetComponentInImmediateChildren<LevelPadlock>(transform.parent);
		exit = McTools.GetComponentInImmediateChildren<LevelExit>(transform.parent);
		
		// The selector stores this launcher at index (int)type.
		selector.Register(this);
		
		if (!padlock || !exit) {
			Debug.LogError("missing LevelPadlock or LevelExit around "+gameObject.name+" or type set to challenge when it's a normal level");
		}
		
		// Only CHALLENGE and NIGHTMARE need a screenshot sign.
		if (type == LevelType.CHALLENGE || type == LevelType.NIGHTMARE) {
			if (!screenshot) {
				Debug.LogError("missing ScreenShotSign around "+gameObject.name+" or type set to challenge when it's a normal level");
			}
		}
	}
	
	public void StartLevel()
	{
		selector.StartLevel(type);
	}
	
	public string GetLeaderboardName()
	{
		CampaignMap.LevelPin pin = CampaignMap.instance.FindLevel(selector.stageName);
		
		if (pin != null) {
			switch(type) {
			case LevelType.NORMAL:
				return pin.levelName;
			case LevelType.CHALLENGE:
				return pin.challengeLevelName;
			case LevelType.NIGHTMARE:
				return pin.nightmareLevelName;
			}
		}
		
		// Reached when no pin matches the stage name or the type is none of the three cases.
		return "unknown";
	}
}
