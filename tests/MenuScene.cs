// The scene objects that the menu, sound, dialogue and input tests build: the UI root and the managers that the
// pause menu (GameGUIManager), Muzak and the dialogue call, as the level select scene or a level holds them (the
// tests begin behind the Steam ownership check, which stays in force; no SteamManager or IntroScene is built).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

public static class MenuScene
{
	/// <summary>The level select scene (a non-game level: its pause menu offers CLEAR PROGRESS); any other name
	/// is a game level.</summary>
	public const string levelSelect = "_LEVEL SELECTOR";

	static GameObject Make(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	/// <summary>A panel root shown and hidden by playing its animation.</summary>
	static GameObject Shown(GameObject root)
	{
		Animation anim = root.AddComponent<Animation>();
		anim.clip = new AnimationClip(root.name + " show", 0.25f);
		anim.AddClip(anim.clip, anim.clip.name);
		return root;
	}

	/// <summary>The dialogue panel of the UI root: a bubble, a typed label and a voice for each speaker.</summary>
	public static NNDialogue Dialogue(Transform root)
	{
		NNDialogue panel = Make("NNDialogue", root).AddComponent<NNDialogue>();
		panel.blurer = Make("Blur", panel.transform);
		panel.personages = new List<NNDialogue.Personage>();
		foreach (DialoguePersonage who in Enum.GetValues(typeof(DialoguePersonage)))
		{
			GameObject bubble = Make(who + " bubble", panel.transform);
			NNDialogue.Personage p = new NNDialogue.Personage { defaultName = who.ToString(), personage = who };
			p.tween = bubble.AddComponent<TweenScale>();
			p.tween.duration = 0.2f;
			p.audio = bubble.AddComponent<AudioSource>();
			GameObject text = Make("Text", bubble.transform);
			p.dialogueLabel = text.AddComponent<UILabel>();
			text.AddComponent<NNTypewriterRegen>();
			panel.personages.Add(p);
		}
		return panel;
	}

	/// <summary>A language the game offers: its flag (named "<name> flag"), its `key = value` text file stored in
	/// Resources under its name and its dialogue file (no file where the text is null).</summary>
	public static Localization.LanguageFile Language(string name, string text, string dialogue = null)
	{
		Texture2D flag = new Texture2D(4, 4);
		flag.name = name + " flag";
		if (text != null) Resources.Add(name, new TextAsset(text));
		return new Localization.LanguageFile { name = name, flag = flag, dialogueFile = dialogue == null ? null : new TextAsset(dialogue) };
	}

	/// <summary>The scene's Localization offering these languages.</summary>
	public static Localization Languages(params Localization.LanguageFile[] languages)
	{
		Localization loc = Make("Localization").AddComponent<Localization>();
		loc.languages = languages;
		return loc;
	}

	/// <summary>A campaign level as the scene file holds it (its unset names empty, its lists empty).</summary>
	public static CampaignMap.LevelPin Pin(string name, string levelName, string requirementName)
	{
		string[] none = new string[0];
		return new CampaignMap.LevelPin
		{
			name = name, levelName = levelName, requirementName = requirementName,
			challengeLevelName = levelName + " challenge", nightmareLevelName = levelName + " nightmare", secretLevelName = "",
			researchToFind = none, nodulesToHeal = none, speciesInLevel = none, speciesInChallenge = none, speciesInNightmare = none
		};
	}

	/// <summary>The UI root, as the boot scene's Loader makes it once for the whole game, with the panels the
	/// pause menu, the dialogue and the level loading use.</summary>
	public static void UI()
	{
		GameObject ui = (GameObject)Object.Instantiate(Host.Boot.UIContainer());
		Dialogue(ui.transform);
		NNDefeat defeat = Make("NNDefeat", ui.transform).AddComponent<NNDefeat>();
		defeat.root = Shown(Make("Defeat Panel", defeat.transform));
		NNBack back = Make("NNBack", ui.transform).AddComponent<NNBack>();
		back.root = Shown(Make("Back Button", back.transform));
		NNFadeToColor fade = Make("NNFadeToColor", ui.transform).AddComponent<NNFadeToColor>();
		fade.tweener = Make("Fade", fade.transform).AddComponent<UIButtonColor>();
	}

	/// <summary>The managers of a scene with the pause menu.</summary>
	public static GameGUIManager Build()
	{
		Make("ObjectManager").AddComponent<ObjectManager>().prefabSkin = new GUISkin();
		Make("PerformanceManager").AddComponent<PerformanceManager>();
		Make("ResearchResourceManager").AddComponent<ResearchResourceManager>();
		Make("LevelManager").AddComponent<LevelManager>();
		Make("Analytics").AddComponent<Analytics>();
		Make("Countly").AddComponent<Countly>();
		CampaignMap map = Make("CampaignMap").AddComponent<CampaignMap>();
		map.levels = new CampaignMap.LevelPin[] { Pin("first level", "level one", ""), Pin("second level", "level two", "level one") };
		Make("Level").AddComponent<Level>();
		GameGUIManager gui = Make("GameGUIManager").AddComponent<GameGUIManager>();
		gui.infoButtonShrinkCurve = gui.bar2IconBarScale = gui.bar2IconIconScale = gui.icon2BarBarScale = gui.icon2BarIconScale = AnimationCurve.Linear(0f, 1f, 0.25f, 0f);
		gui.clickSound = gui.clickSoundHeavy = gui.failClickSound = new AudioClip("click", 0.1f);
		Music();
		Make("DialogueManager").AddComponent<DialogueManager>();
		Make("GameEventManager").AddComponent<GameEventManager>();
		GameObject camera = Make("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<SetCameraFX>();
		camera.AddComponent<MouseOrbitAndZoomCamera>();
		Make("CustomCursor").AddComponent<CustomCursor>();
		Make("SoundManager").AddComponent<SoundManager>();
		// A robot of the scene: GameGUIManager sorts Stats.allStats every second, and that list is made by the
		// first Stats that wakes.
		Make("Robot").AddComponent<Stats>().isEnemy = false;
		return gui;
	}

	/// <summary>The level's music: Muzak's three layers, the credits' music and the ambient sound.</summary>
	public static Muzak Music()
	{
		Muzak muzak = Make("Muzak").AddComponent<Muzak>();
		muzak.sourceSoft = Make("Soft").AddComponent<AudioSource>();
		muzak.sourceNormal = Make("Normal").AddComponent<AudioSource>();
		muzak.sourceHard = Make("Hard").AddComponent<AudioSource>();
		muzak.creditSource = Make("Credits").AddComponent<AudioSource>();
		muzak.creditSource.clip = new AudioClip("credits", 120f);
		muzak.zikCombo = new Muzak.ZikCombo[] { new Muzak.ZikCombo { soft = new AudioClip("soft", 60f), normal = new AudioClip("normal", 60f), hard = new AudioClip("hard", 60f) } };
		muzak.crossFade = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		Make("Ambient").AddComponent<AudioSource>().gameObject.AddComponent<AmbientSoundManager>();
		return muzak;
	}

	/// <summary>Makes the UI root where there is none yet, registers the scene (the managers and what `more`
	/// builds) under the level name (the level select unless another is given) and loads it, as the game loads a
	/// level.</summary>
	public static GameGUIManager Load(Action more = null, int index = 1, string levelName = levelSelect)
	{
		if (NNManager.instance == null) Engine.BuildScene(UI);
		GameGUIManager gui = null;
		Engine.AddScene(index, levelName, () => { gui = Build(); if (more != null) more(); });
		Application.LoadLevel(index);
		Engine.Step();
		Engine.Step();
		return gui;
	}
}
