// The scene objects that the progress jobs' tests (title, campaign, research, customise, bestiary) add to the start's
// title scene and to tests/LevelScene's level: the panels a level load reaches, the campaign's pins and research, with
// only the inspector fields the code dereferences.
using UnityEngine;
using Xunit;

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

	/// <summary>A campaign level: its name (also its scene's), the level it needs, its challenge and nightmare scenes.</summary>
	public static CampaignMap.LevelPin Pin(string name, string requirement, string challenge = "", string nightmare = "")
	{
		return new CampaignMap.LevelPin { name = name, levelName = name, requirementName = requirement, challengeLevelName = challenge, nightmareLevelName = nightmare, nodulesToHeal = new string[0], speciesInLevel = new string[0], speciesInChallenge = new string[0], speciesInNightmare = new string[0] };
	}

	public static Research Research(string name, string parent, int cost)
	{
		return new Research { name = name, parent = parent, cost = cost, category = global::Research.Category.TURRET, additionalRequirements = new string[0] };
	}

	static GameObject Panel(string name, Transform parent)
	{
		GameObject root = Make(name + " Panel", parent);
		Animation anim = root.AddComponent<Animation>();
		anim.AddClip(new AnimationClip(name, 0.25f), name);
		anim.clip = anim.GetClip(name);
		return root;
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

	/// <summary>The panels and managers of the title's UI that a level load and the campaign reach.</summary>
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
