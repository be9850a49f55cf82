// The scene objects that the progress jobs' tests build: the UI container and title scene of the start, the panels and
// managers that loading a level and the campaign map reach, with only the inspector fields the code dereferences.
using System;
using UnityEngine;
using Xunit;

/// <summary>The progress jobs' tests: besides the fresh engine, the game's prefs (held in memory by SteamPlayerPrefs for
/// the whole run) and the guest login start empty.</summary>
public abstract class ProgressTest : EngineTest
{
	protected ProgressTest()
	{
		XPlayerPrefs.DeleteAll();
		WebSocial.guestLogin = false;
	}
}

public static class Scenes
{
	static GameObject Make(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	/// <summary>A button under a panel that sends functionName to the panel when clicked, as NGUI's UIButtonMessage does.</summary>
	public static GameObject Button(string name, Component panel, string functionName)
	{
		GameObject go = Make(name, panel.transform);
		UIButtonMessage message = go.AddComponent<UIButtonMessage>();
		message.target = panel.gameObject;
		message.functionName = functionName;
		return go;
	}

	/// <summary>The title scene as the start loads it, with the UI container, after its first frame: the Steam check
	/// has refused and holds STEAM_ERROR; the title panel is shown as it would be past the check.</summary>
	public static void Title()
	{
		Engine.Reset();
		Engine.AddScene(1, Host.Boot.introLevelName, Host.Boot.TitleScene);
		Engine.AddScene(2, "__bestiary", Loaded);
		SetCameraFX.SetBlur(false);
		Engine.BuildScene(() =>
		{
			Panels(CoopTests.ChatUI().transform);
			Host.Boot.TitleScene();
			CampaignMap.instance.levels = new CampaignMap.LevelPin[] { Pin("Tutorial", null) };
		});
		Engine.Step();
		Assert.Equal(NNMODE.STEAM_ERROR, NNManager.instance.mode);
		NNTitle.instance.Show();
	}

	public static CampaignMap.LevelPin Pin(string name, string requirement)
	{
		return new CampaignMap.LevelPin { name = name, levelName = name, requirementName = requirement, challengeLevelName = "", nightmareLevelName = "", nodulesToHeal = new string[0], speciesInLevel = new string[0], speciesInChallenge = new string[0], speciesInNightmare = new string[0] };
	}

	static GameObject Panel(string name, Transform parent)
	{
		GameObject root = Make(name + " Panel", parent);
		Animation anim = root.AddComponent<Animation>();
		anim.AddClip(new AnimationClip(name, 0.25f), name);
		anim.clip = anim.GetClip(name);
		return root;
	}

	/// <summary>The objects that stay loaded from the start on (the UI container with its panels, LevelManager,
	/// ChatManager), built as the start leaves them; the test then registers and loads its scenes.</summary>
	public static Transform Boot(Action<Transform> panels = null)
	{
		Engine.Reset();
		Transform root = null;
		Engine.BuildScene(() =>
		{
			root = CoopTests.ChatUI().transform;
			Panels(root);
			if (panels != null) panels(root);
			Make("LevelManager").AddComponent<LevelManager>();
		});
		return root;
	}

	/// <summary>Registers a scene that holds the managers every game scene holds, then what build adds.</summary>
	public static void Scene(int index, string name, Action build)
	{
		Engine.AddScene(index, name, () =>
		{
			Make("ObjectManager").AddComponent<ObjectManager>().prefabSkin = new GUISkin();
			Make("PerformanceManager").AddComponent<PerformanceManager>();
			GameGUIManager gui = Make("GameGUIManager").AddComponent<GameGUIManager>();
			gui.infoButtonShrinkCurve = gui.bar2IconBarScale = gui.bar2IconIconScale = gui.icon2BarBarScale = gui.icon2BarIconScale = AnimationCurve.Linear(0f, 1f, 0.25f, 0f);
			GameObject camera = Make("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<SetCameraFX>();
			camera.AddComponent<MouseOrbitAndZoomCamera>();
			Make("Analytics").AddComponent<Analytics>();
			Make("CustomCursor").AddComponent<CustomCursor>();
			Make("CampaignMap").AddComponent<CampaignMap>();
			ResearchResourceManager research = Make("ResearchResourceManager").AddComponent<ResearchResourceManager>();
			research.categories = new ResearchResourceManager.ResearchCategory[] { new ResearchResourceManager.ResearchCategory { name = "turrets", category = global::Research.Category.TURRET } };
			research.researchable = new Research[] { Research("laser mk1", null, 0), Research("laser mk2", "laser mk1", 10), Research("laser mk3", "laser mk2", 30) };
			research.researchable[0].freeResearchGivenAtStart = true;
			Make("GameEventManager").AddComponent<GameEventManager>();
			Make("TutorialArrow").AddComponent<TutorialArrow>();
			build();
			Make("Level").AddComponent<Level>();
		});
	}

	public static Research Research(string name, string parent, int cost)
	{
		return new Research { name = name, parent = parent, cost = cost, category = global::Research.Category.TURRET, additionalRequirements = new string[0] };
	}

	/// <summary>Loads a registered scene as the game does and runs its first frame.</summary>
	public static void Load(string name)
	{
		Application.LoadLevel(name);
		Engine.RunUntil(() => Application.loadedLevelName == name, 10);
		Engine.Step();
	}

	/// <summary>The new-species banner and the bestiary's panel, for the UI container.</summary>
	public static void SpeciesPanels(Transform ui)
	{
		GameObject banner = Make("NNNewSpecies", ui);
		NNNewSpecies species = banner.AddComponent<NNNewSpecies>();
		species.audio = banner.GetComponent<AudioSource>();
		species.root = Panel("new species", banner.transform);
		species.label = Make("Name", species.root.transform).AddComponent<UILabel>();
		species.creatureImage = Make("Picture", species.root.transform).AddComponent<UITexture>();
		NNZoo zoo = Make("NNZoo", ui).AddComponent<NNZoo>();
		zoo.childToHide = Panel("zoo", zoo.transform);
		zoo.anim = zoo.childToHide.animation;
		zoo.nameOfThing = Make("Name", zoo.childToHide.transform).AddComponent<UILabel>();
		zoo.nameOfThing.gameObject.AddComponent<NNTypewriterRegen>();
		zoo.description = Make("Description", zoo.childToHide.transform).AddComponent<UILabel>();
		zoo.description.gameObject.AddComponent<NNTypewriterRegen>();
	}

	/// <summary>The dialogue panel, with no speakers: the zoom on a world sign pauses it.</summary>
	public static void Dialogue(Transform ui)
	{
		NNDialogue dialogue = Make("NNDialogue", ui).AddComponent<NNDialogue>();
		dialogue.blurer = Make("Blur", dialogue.transform);
		dialogue.personages = new System.Collections.Generic.List<NNDialogue.Personage>();
	}

	/// <summary>A scene that a level load reaches: of the managers every game scene holds, those the load still uses.</summary>
	public static void Loaded()
	{
		Make("ObjectManager").AddComponent<ObjectManager>().prefabSkin = new GUISkin();
		Make("CampaignMap").AddComponent<CampaignMap>();
	}

	/// <summary>The screen fade that a level load plays.</summary>
	public static void Fade(Transform ui)
	{
		NNFadeToColor fade = Make("NNFadeToColor", ui).AddComponent<NNFadeToColor>();
		fade.tweener = Make("Fade", fade.transform).AddComponent<UIButtonColor>();
	}

	/// <summary>The UI root of a scene being built (before NNManager wakes).</summary>
	public static Transform UI()
	{
		return ((NNManager)UnityEngine.Object.FindObjectOfType(typeof(NNManager))).transform;
	}

	/// <summary>The panels and managers that loading a level reaches.</summary>
	public static void Panels(Transform ui)
	{
		NNBack back = Make("NNBack", ui).AddComponent<NNBack>();
		back.root = Panel("back", back.transform);
		NNDefeat defeat = Make("NNDefeat", ui).AddComponent<NNDefeat>();
		defeat.root = Panel("defeat", defeat.transform);
		Dialogue(ui);
		Fade(ui);
		AchievementManager achievements = Make("AchievementManager").AddComponent<AchievementManager>();
		achievements.achievementScrollIn = achievements.achievementScrollOut = AnimationCurve.Linear(0f, 0f, 0.5f, 1f);
	}
}
