// Achievements: earned from their game events in a level, recorded in the prefs and on the test's own Steam
// client, and done only where both hold them; the campaign lists them in the achievements panel, whose claim buttons
// pay each reward once.
using System;
using ManagedSteam;
using UnityEngine;
using Xunit;

public class AchievementTests : EngineTest
{
	static AchievementManager.Achievement Achievement(string name, string friendlyName, int reward)
	{
		return new AchievementManager.Achievement { name = name, friendlyName = friendlyName, description = "D " + name, icon = new Texture2D(8, 8), color = Color.red, rewardAmount = reward };
	}

	static NNAchiementDraggableButton[] Listed()
	{
		Engine.Step();
		return NNAchievement.instance.gridParent.GetComponentsInChildren<NNAchiementDraggableButton>();
	}

	[Fact]
	public void AWinWithNoTurretsEarnsItsAchievementsOnceInThePrefsAndOnSteamAndThePanelPaysEachRewardOnce()
	{
		SteamClient client = SteamClient.Start(76561190000000005, "Tess");
		// Four levels done: the achievements panel opens.
		string[] done = { "one", "two", "three", "four" };
		foreach (string level in done) XPlayerPrefs.SetInt("level-completed-" + level, 1);
		LevelScene.Load(s =>
		{
			// The chat, which the campaign tells it is out of a game.
			Scenes.Chat(s.ui);
			Make("SteamManager").AddComponent<SteamManager>();
			Scenes.Achievements(Achievement("noturretsused", "No Turrets", 5), Achievement("friend of Nikola", "Friend", 7), Achievement("nostrawberryspent", "Thrifty", 9));
			Make("Achievement Challenges").AddComponent<AchievementChallenges>();
			Find<GameGUIManager>().diamondCollectSound = new AudioClip("diamond", 0.2f);
			Find<CampaignMap>().levels = Array.ConvertAll(done, l => Scenes.Pin(l, l, null, false, false));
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

		// The campaign map, as the title's Play starts it, lists the two earned, claimable, under their friendly names.
		CampaignMap.instance.Initialise();
		NNAchievement.instance.Show();
		NNAchiementDraggableButton[] listed = Listed();
		Assert.Equal(new[] { "No Turrets", "Friend" }, Array.ConvertAll(listed, b => b.label.text));
		Assert.All(listed, b => Assert.True(b.claimable));
		Assert.Equal("D noturretsused", listed[0].description.text);
		Assert.Equal("5", listed[0].claimPrize.text);
		Assert.Equal(Color.red, listed[0].bg.color);
		Assert.Same(AchievementManager.instance.achievements[0].icon, listed[0].sprite.mainTexture);

		// Claimed through its button: the reward is paid once, and the list comes back with it claimed.
		int diamonds = ResearchResourceManager.instance.resource;
		Click(listed[0].claimButton);
		Assert.Equal(diamonds + 5, ResearchResourceManager.instance.resource);
		Assert.True(AchievementManager.instance.IsAchievementClaimed("noturretsused"));
		listed = Listed();
		Assert.Equal(new[] { false, true }, Array.ConvertAll(listed, b => b.claimable));
		Click(listed[0].claimButton);
		Assert.Equal(diamonds + 5, ResearchResourceManager.instance.resource);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void OpeningAndClosingTheAchievementsListTurnsTheBackgroundEffectsOffAndBackOn()
	{
		Engine.BuildScene(() => Scenes.UI());
		Bloom bloom = Make("Main Camera").AddComponent<Bloom>();
		NNBG.instance.fx.Add(bloom);
		GameObject open = Scenes.Button("Open", NNAchievement.instance, "ToggleOpen");

		Click(open);
		Assert.False(bloom.enabled);
		Click(open);
		Assert.True(bloom.enabled);
		Assert.Empty(Engine.exceptions);
	}
}
