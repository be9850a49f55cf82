// The campaign map and level select: a level opens once the level it needs is completed, a locked one stays
// shut, stars add up from the saved scores, and each difficulty's launcher loads its own scene.
using UnityEngine;
using Xunit;
using LevelType = LevelSpecifics.LevelType;

public class CampaignTests : EngineTest
{
	static readonly CampaignMap.LevelPin[] pins =
	{
		Scenes.Pin("_stage1", "_stage1", null),
		Scenes.Pin("_stage2", "_stage2", "_stage1", nightmare: false),
		Scenes.Pin("_stage3", "_stage3", "_stage2", false, false),
	};

	/// <summary>One difficulty of a stage: its LaunchLevel (with the booster that glows once it is won, unless left
	/// out) beside its padlock, exit and, for challenge and nightmare, the screenshot sign.</summary>
	static void Launcher(GameObject stage, LevelType type, bool booster = true)
	{
		Transform group = Make(type.ToString(), stage.transform).transform;
		GameObject launch = Make("Launch", group);
		launch.AddComponent<LaunchLevel>().type = type;
		if (booster) Make("Booster", launch.transform).AddComponent<Booster>();
		GameObject padlock = Make("Padlock", group);
		padlock.AddComponent<LevelPadlock>().fx = Make("Unlock FX");
		padlock.GetComponent<LevelPadlock>().animator = padlock.AddComponent<Animator>();
		Make("Exit", group).AddComponent<LevelExit>();
		if (type == LevelType.NORMAL) return;
		GameObject sign = Make("Screenshot", group);
		sign.AddComponent<ScreenShotSign>().textureRenderer = sign.AddComponent<MeshRenderer>();
	}

	/// <summary>The level select: the campaign's pins, a LevelSelector for each (woken after its launchers have
	/// registered with it, as its Awake expects) and the LevelSelectorManager; the pins' scenes can be loaded. The
	/// normal launcher of the stage named boosterless has no booster.</summary>
	static void LevelSelect(string boosterless = null)
	{
		Engine.Reset();
		int index = 3;
		foreach (CampaignMap.LevelPin pin in pins)
			foreach (string level in new string[] { pin.levelName, pin.challengeLevelName, pin.nightmareLevelName })
				if (level != "") Engine.AddScene(index++, level, Scenes.Loaded);
		LevelScene.Load(s =>
		{
			Find<CampaignMap>().levels = pins;
			HintManager hints = Make("HintManager").AddComponent<HintManager>();
			hints.hints = new string[] { "HINT 1" };
			hints.introProfiles = new HintManager.IntroProfile[] { new HintManager.IntroProfile { name = "PROFILE 1" } };
			Make("TimeManager").AddComponent<TimeManager>();
			Make("TutorialArrow").AddComponent<TutorialArrow>();
			foreach (CampaignMap.LevelPin pin in pins)
			{
				GameObject stage = Make(pin.name);
				Launcher(stage, LevelType.NORMAL, pin.name != boosterless);
				if (pin.challengeLevelName != "") Launcher(stage, LevelType.CHALLENGE);
				if (pin.nightmareLevelName != "") Launcher(stage, LevelType.NIGHTMARE);
				stage.AddComponent<LevelSelector>().stageName = pin.levelName;
			}
			Make("LevelSelectorManager").AddComponent<LevelSelectorManager>();
		});
	}

	static LaunchLevel Launcher(string stage, LevelType type)
	{
		foreach (LevelSelector s in Object.FindObjectsOfType(typeof(LevelSelector)))
			if (s.name == stage) return s.transform.Find(type + "/Launch").GetComponent<LaunchLevel>();
		return null;
	}

	static bool Open(string stage, LevelType type)
	{
		LaunchLevel launcher = Launcher(stage, type);
		return launcher.gameObject.activeSelf && !launcher.padlock.gameObject.activeSelf;
	}

	[Fact]
	public void CompletedRequirementsOpenLevelsStarsAddUpAndEachDifficultyLoadsItsScene()
	{
		// Stage 1 won with 12 points (2 stars) and its challenge with 25 (3 stars); stage 2 needs stage 1, stage 3 stage 2.
		XPlayerPrefs.SetInt("level-completed-_stage1", 1);
		XPlayerPrefs.SetInt("level-score-_stage1", 12);
		XPlayerPrefs.SetInt("level-completed-_stage1challenge", 1);
		XPlayerPrefs.SetInt("level-score-_stage1challenge", 25);
		LevelSelect();

		Assert.True(Open("_stage1", LevelType.CHALLENGE));
		Assert.True(Open("_stage1", LevelType.NIGHTMARE));
		Assert.True(Open("_stage2", LevelType.NORMAL));
		Assert.False(Open("_stage2", LevelType.CHALLENGE));
		Assert.False(Open("_stage3", LevelType.NORMAL));
		Assert.Equal(5, CampaignMap.instance.GetTotalStars());

		// A second launch while the first level is loading is refused: the first one loads.
		Launcher("_stage1", LevelType.NORMAL).StartLevel();
		Launcher("_stage2", LevelType.NORMAL).StartLevel();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "_stage1", 300));

		LevelSelect();
		Launcher("_stage1", LevelType.CHALLENGE).StartLevel();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "_stage1 challenge", 300));

		LevelSelect();
		Launcher("_stage1", LevelType.NIGHTMARE).StartLevel();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "_stage1 nightmare", 300));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ACompletedLevelWhoseLauncherHasNoBoosterStillOpensWhatItUnlocks()
	{
		XPlayerPrefs.SetInt("level-completed-_stage1", 1);
		LevelSelect(boosterless: "_stage1");

		Assert.True(Open("_stage1", LevelType.CHALLENGE));
		Assert.True(Open("_stage2", LevelType.NORMAL));
		Assert.Empty(Engine.exceptions);
	}
}
