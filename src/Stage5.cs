/*
 * Pauses waves on Awake and again when the level-start script finishes. The first kill of the
 * Telluric Corruptor unlocks the mutagel vat research and awards its achievement.
 */
using UnityEngine;

public class Stage5 : StageChallenge
{
	void Awake()
	{
		WaveGenerator.instance.Pause();
	}

    public override void OnKill(Item item)
    {
        base.OnKill(item);

        if (item.baseName == "GLACeNTO Telluric Corruptor" && !ResearchResourceManager.instance.IsResearched("deployable mutagel vat"))
        {
            ResearchResourceManager.instance.SetResearched("deployable mutagel vat");
            AchievementManager.instance.AwardAchievement("mutagel");
        }
    }

	public override void OnLevelStartScriptFinished()
	{
		WaveGenerator.instance.Pause();
	}
}
