// Analytics: the game's own events reaching Countly, kept from the first scene across a level load, with
// their segmentation (the Countly stand-in logs each event it is posted; the test reads that log). A plain
// Analytics.Event (quit) is SteamTests'.
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class AnalyticsTests : EngineTest
{
	readonly StringWriter log = new StringWriter();

	public AnalyticsTests() { Console.SetOut(log); }

	string[] Events(string key)
	{
		return Array.FindAll(log.ToString().Split('\n'), l => l.StartsWith("Countly event '" + key + "'"));
	}

	[Fact]
	public void LevelStartAndResearchReachCountlyWithTheLevelTheyHappenIn()
	{
		XPlayerPrefs.SetInt("resources-forest", 30);
		Scenes.Load(() =>
		{
			HintManager hints = Make("HintManager").AddComponent<HintManager>();
			hints.hints = new string[] { "HINT BUILD" };
			hints.introProfiles = new HintManager.IntroProfile[] { new HintManager.IntroProfile { name = "WORM", description = "WORM INFO" } };
			Scenes.Researchable(Scenes.Research("laser", "", 0, true), Scenes.Research("laser mk1", "laser", 20));
		});
		Engine.AddScene(2, "level one", () => Scenes.Build());
		Countly countly = Countly.Instance;

		CampaignMap.instance.LoadLevel(CampaignMap.instance.levels[0], false);
		Assert.True(Engine.RunUntil(() => Events("Start Level").Length > 0, 500));
		Assert.Contains("segmentation {level=first level, user=", Assert.Single(Events("Start Level")));
		// The first scene's Countly stays for the level; the level's own copy goes.
		Assert.Same(countly, Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(Countly))));
		Assert.Same(countly, Countly.Instance);

		ResearchResourceManager research = ResearchResourceManager.instance;
		Research laser = research.GetResearch("laser mk1");
		Assert.True(research.DoResearch(laser));
		// Researched already: refused, and not reported again.
		Assert.False(research.DoResearch(laser));
		Assert.Single(Events("researched"), e => e.Contains("segmentation {value=laser mk1, level=first level}"));

		Assert.Empty(Engine.exceptions);
	}
}
