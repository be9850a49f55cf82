/*
 * Keeps waves paused from Start until the intro script finishes. Grants a research item and an
 * achievement on the first win, and upgrades the shuttle booster when the deployed item matches
 * the drive prefab on the master.
 */
using UnityEngine;

public class Stage6a : GameEventListener {
	public ResearchItem achievementResearchItem;
	public Deployable placidDrivePrefab;
	
void Start () {
	WaveGenerator.instance.Pause();
}
	public override void OnLevelStartScriptFinished ()
	{
		Debug.Log("WOO SPAWNING");
		WaveGenerator.instance.Resume();
	}
	
	public override void OnLevelWinCondition ()
	{
		// Skipped once "escape" is done, so the research unlock happens only together with the
		// first award.
		if (!AchievementManager.instance.IsAchievementDone("escape")) {
			ResearchResourceManager.instance.SetResearched(achievementResearchItem.researchThing);
			AchievementManager.instance.AwardAchievement("escape");
		}
	}
	
	public override void OnDeploy (Player player, Deployable deployed)
	{
		if (deployed.baseName == placidDrivePrefab.baseName && NetworkManager.isMaster)
		{
			Shuttle.instance.UpgradeBooster (4);
		}
	}
}
