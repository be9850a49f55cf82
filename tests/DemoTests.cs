// Demo gating: a demo build (WebSocialConfig.isDemo) starts on its own first level and leaves out the
// research that is not in the demo, even research the full game saved as done; its settings object keeps to the
// next scene.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DemoTests : EngineTest
{
	static Research Item(string name, string parent, bool inDemo, bool free = false)
	{
		Research r = Scenes.Research(name, parent, 10, free);
		r.notInDemo = !inDemo;
		return r;
	}

	[Fact]
	public void DemoStartsOnItsOwnLevelAndOffersOnlyDemoResearch()
	{
		XPlayerPrefs.SetInt("research-unlock-flamer", 1);
		XPlayerPrefs.SetInt("level-completed-tutorial", 1);
		Scenes.Load(() =>
		{
			// Placed under another object of the scene, it still keeps to the next scene.
			Make("WebSocialConfig", Make("Settings").transform).AddComponent<WebSocialConfig>().isDemo = true;
			CampaignMap map = Find<CampaignMap>();
			CampaignMap.LevelPin full = Scenes.Pin("tutorial", "tutorial", "");
			full.hideInDemo = true;
			CampaignMap.LevelPin demo = Scenes.Pin("demo tutorial", "demo tutorial", "");
			demo.demoOnly = true;
			map.levels = new CampaignMap.LevelPin[] { full, demo, Scenes.Pin("hills", "hills", "tutorial") };
			Scenes.Researchable(Item("laser", "", true, true), Item("laser mk1", "laser", true), Item("flamer", "", false, true), Item("flamer mk1", "flamer", false));
		});

		Assert.Equal("demo tutorial", CampaignMap.instance.GetFirstLevel().levelName);
		// The full game's tutorial, completed, does not count in the demo.
		Assert.False(LevelManager.instance.CompletedTutorial());

		ResearchResourceManager research = ResearchResourceManager.instance;
		Assert.True(research.IsResearched("laser"));
		Assert.False(research.IsResearched("flamer"));
		List<string> offered = research.ResearchesAvailable(Research.Category.TURRET).ConvertAll(r => r.name);
		Assert.Equal(new List<string> { "laser mk1" }, offered);
		Assert.Empty(Engine.exceptions);

		Engine.AddScene(2, "demo tutorial", () => { });
		Application.LoadLevel(2);
		Engine.Step();
		Assert.True(WebSocialConfig.instance && WebSocialConfig.instance.isDemo);
	}
}
