// Job 16, achievements: earned from their game events in a level, recorded in the prefs and on the test's own Steam
// client, and done only where both hold them.
using ManagedSteam;
using UnityEngine;
using Xunit;

public class AchievementTests : EngineTest
{
	[Fact]
	public void AWinWithNoTurretsEarnsItsAchievementsOnceInThePrefsAndOnSteam()
	{
		SteamClient client = SteamClient.Start(76561190000000005, "Tess");
		LevelScene.Load(s =>
		{
			Make("SteamManager").AddComponent<SteamManager>();
			AchievementManager achievements = Make("AchievementManager").AddComponent<AchievementManager>();
			achievements.achievementScrollIn = achievements.achievementScrollOut = AnimationCurve.Linear(0f, 0f, 0.5f, 1f);
			Make("Achievement Challenges").AddComponent<AchievementChallenges>();
		});
		// Done here before, but never on Steam: not done.
		XPlayerPrefs.SetInt("achievement-noturretsused", 1);
		Assert.False(AchievementManager.instance.IsAchievementDone("noturretsused"));

		GameEventManager.instance.OnLevelWinCondition();
		foreach (string name in new[] { "noturretsused", "friend of Nikola" })
		{
			Assert.Equal(1, XPlayerPrefs.GetInt("achievement-" + name, 0));
			Assert.Contains(name, client.achievements);
			Assert.True(AchievementManager.instance.IsAchievementDone(name));
		}
		Assert.DoesNotContain("nostrawberryspent", client.achievements);
		string logged = XPlayerPrefs.GetString("achievement-change", "");
		Assert.Equal("noturretsused\nfriend of Nikola", logged);

		// Won again: nothing new is recorded.
		GameEventManager.instance.OnLevelWinCondition();
		Assert.Equal(logged, XPlayerPrefs.GetString("achievement-change", ""));
		Assert.Equal(2, client.achievements.Count);
		Assert.Empty(Engine.exceptions);
	}
}
