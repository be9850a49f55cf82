/*
 * On winning, after the base challenge handling, unlocks the sentry gun research and awards
 * "escape" if that research is not yet done.
 */
using UnityEngine;

public class Stage6nightmare : StageChallenge {
	

	public override void OnLevelWinCondition ()
	{
		base.OnLevelWinCondition ();
		
		if (!ResearchResourceManager.instance.IsResearched("deployable sentry gun"))
		{
			ResearchResourceManager.instance.SetResearched("deployable sentry gun");
			AchievementManager.instance.AwardAchievement("escape");
		}
	}
	
	
}
