/*
 * On winning, after the base challenge handling, awards secretAchievement only if LevelManager
 * does not yet count this scene as completed.
 */
using UnityEngine;

public class StageSecret : StageChallenge {

	public string secretAchievement = string.Empty;
	
	public override void OnLevelWinCondition ()
	{
		base.OnLevelWinCondition ();
		
		if (!LevelManager.IsLevelCompleted(Application.loadedLevelName))
		{
			AchievementManager.instance.AwardAchievement(secretAchievement);
		}
	}
}
