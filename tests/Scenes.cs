// The scene objects that the title, menu and UI tests build, and that tests/LevelScene's level reuses: the UI root
// with the panels every scene shows (and the chat), the managers of a game scene and of a scene with the pause menu,
// the music, the spider's customising, the campaign's pins, research and languages, with only the inspector fields
// the code dereferences. The tests begin behind the Steam ownership check, which stays in force: no SteamManager or
// IntroScene is built here but the title's.
using System;
using UnityEngine;
using Xunit;
using static EngineTest;

public static class Scenes
{
	/// <summary>The level select scene (a non-game level: its pause menu offers CLEAR PROGRESS); any other name
	/// is a game level.</summary>
	public const string levelSelect = "_LEVEL SELECTOR";

	/// <summary>A button (under the panel unless another parent is given) that sends functionName to the panel when
	/// clicked, as NGUI's UIButtonMessage does.</summary>
	public static GameObject Button(string name, Component panel, string functionName, Transform parent = null)
	{
		GameObject go = Make(name, parent ?? panel.transform);
		UIButtonMessage message = go.AddComponent<UIButtonMessage>();
		message.target = panel.gameObject;
		message.functionName = functionName;
		return go;
	}

	/// <summary>A panel root shown and hidden by playing its animation.</summary>
	public static GameObject Panel(string name, Transform parent)
	{
		GameObject root = Make(name, parent);
		Animation anim = root.AddComponent<Animation>();
		anim.AddClip(anim.clip = new AnimationClip(name, 0.5f), name);
		return root;
	}

	/// <summary>The UI root, as the boot scene's Loader makes it once for the whole game, with the panels that a level
	/// load, the pause menu and the dialogue use (a bubble, a typed label and a voice for each speaker), the
	/// achievements panel that the campaign fills, and the chat panel with its ChatManager where asked.</summary>
	public static Transform UI(bool chat = false)
	{
		Transform ui = ((GameObject)UnityEngine.Object.Instantiate(Host.Boot.UIContainer())).transform;
		NNDefeat defeat = Make("NNDefeat", ui).AddComponent<NNDefeat>();
		defeat.root = Panel("Defeat Panel", defeat.transform);
		NNBack back = Make("NNBack", ui).AddComponent<NNBack>();
		back.root = Panel("Back Button", back.transform);
		NNSnapshot snapshot = Make("NNSnapshot", ui).AddComponent<NNSnapshot>();
		snapshot.root = Make("Snapshot", snapshot.transform);
		NNFadeToColor fade = Make("NNFadeToColor", ui).AddComponent<NNFadeToColor>();
		fade.tweener = Make("Fade", fade.transform).AddComponent<UIButtonColor>();
		NNDialogue dialogue = Make("NNDialogue", ui).AddComponent<NNDialogue>();
		dialogue.blurer = Make("Blur", dialogue.transform);
		foreach (DialoguePersonage who in Enum.GetValues(typeof(DialoguePersonage)))
		{
			GameObject bubble = Make(who + " bubble", dialogue.transform);
			NNDialogue.Personage p = new NNDialogue.Personage { defaultName = who.ToString(), personage = who };
			p.tween = bubble.AddComponent<TweenScale>();
			p.tween.duration = 0.2f;
			p.audio = bubble.AddComponent<AudioSource>();
			GameObject text = Make("Text", bubble.transform);
			p.dialogueLabel = text.AddComponent<UILabel>();
			text.AddComponent<NNTypewriterRegen>();
			dialogue.personages.Add(p);
		}
		AchievementPanel(ui);
		if (chat) Chat(ui);
		return ui;
	}

	/// <summary>The achievements panel and the backdrop it turns on: a grid of entries copied from one whose claim
	/// button, shown while the entry is claimable, sends Claim to the entry.</summary>
	static void AchievementPanel(Transform ui)
	{
		Make("NNBG", ui).AddComponent<NNBG>();
		NNAchievement panel = Make("NNAchievement", ui).AddComponent<NNAchievement>();
		panel.root = Panel("Achievements Panel", panel.transform);
		panel.open = panel.show = panel.root.animation.clip;
		panel.gridParent = Make("Grid", panel.root.transform).AddComponent<UIGrid>();
		panel.unclaimedAchievementBlinker = Make("Blinker", panel.root.transform);
		NNAchiementDraggableButton entry = Make("Achievement").AddComponent<NNAchiementDraggableButton>();
		entry.bg = entry.gameObject.AddComponent<UISprite>();
		entry.sprite = Make("Icon", entry.transform).AddComponent<UITexture>();
		entry.label = Make("Name", entry.transform).AddComponent<UILabel>();
		entry.description = Make("Description", entry.transform).AddComponent<UILabel>();
		entry.padlock = Make("Padlock", entry.transform);
		entry.claim = Make("Claim", entry.transform);
		entry.claimPrize = Make("Prize", entry.claim.transform).AddComponent<UILabel>();
		entry.claimButton = Button("Claim Button", entry, "Claim", entry.claim.transform);
		Engine.Prefab(entry.gameObject);
		panel.buttonPrefab = entry;
	}

	/// <summary>The achievement manager with these achievements, each pop-up sliding in and out in half a second.</summary>
	public static AchievementManager Achievements(params AchievementManager.Achievement[] achievements)
	{
		AchievementManager manager = Make("AchievementManager").AddComponent<AchievementManager>();
		manager.achievementScrollIn = manager.achievementScrollOut = AnimationCurve.Linear(0f, 0f, 0.5f, 1f);
		manager.achievements = achievements;
		return manager;
	}

	/// <summary>The chat panel as NNChat and ChatManager use it, and the ChatManager.</summary>
	public static void Chat(Transform ui)
	{
		NNChat chat = Make("NNChat", ui).AddComponent<NNChat>();
		chat.root = Make("Chat Panel", chat.transform);
		chat.show = new AnimationClip("chat show", 0.25f);
		chat.coopSlide = new AnimationClip("chat slide", 0.25f);
		chat.anim = chat.root.AddComponent<Animation>();
		chat.anim.AddClip(chat.show, chat.show.name);
		chat.anim.AddClip(chat.coopSlide, chat.coopSlide.name);
		chat.OPENButton = Make("Open", chat.root.transform);
		chat.CLOSEButton = Make("Close", chat.root.transform);
		chat.OPENCHATButton = Make("Open Chat", chat.root.transform);
		chat.COOPButton = Make("Co-op", chat.root.transform);
		chat.playersList = Make("Players", chat.root.transform);
		chat.checkBoxLock = Make("Lock", chat.playersList.transform).AddComponent<UICheckbox>();
		chat.localPlayer = Make("Local Player", chat.playersList.transform).AddComponent<NNPlayer>();
		chat.localPlayer.root = Make("Slot", chat.localPlayer.transform);
		chat.localPlayer.activatedClip = new AnimationClip("slot on", 0.25f);
		chat.localPlayer.root.AddComponent<Animation>().AddClip(chat.localPlayer.activatedClip, "slot on");
		chat.localPlayer.crown = Make("Crown", chat.localPlayer.root.transform);
		chat.localPlayer.ping = Make("Ping", chat.localPlayer.root.transform).AddComponent<UILabel>();
		chat.tabListParent = Make("Tabs", chat.root.transform).AddComponent<UIGrid>();
		chat.ingameTab = Make("In-game Tab", chat.tabListParent.transform).AddComponent<NNIRCTab>();
		chat.ingameTab.bm = chat.ingameTab.gameObject.AddComponent<UIButtonMessage>();
		chat.chatTextList = Make("Chat Text", chat.root.transform).AddComponent<UITextList>();
		chat.chatTextList.textLabel = chat.chatTextList.gameObject.AddComponent<UILabel>();
		GameObject input = Make("Chat Input", chat.root.transform);
		input.AddComponent<UIInput>().eventReceiver = chat.gameObject;
		chat.chatInput = input.AddComponent<ChatInput>();
		GameObject hover = Make("Hover Chat", ui);
		hover.AddComponent<UILabel>();
		chat.ingameHoverChat = hover.AddComponent<NNCopyMessage>();
		chat.ingameHoverChat.transparencyTween = hover.AddComponent<TweenAlpha>();
		Make("ChatManager").AddComponent<ChatManager>();
	}

	/// <summary>The title scene as the start loads it, with the UI root and its chat, after its first frame: the Steam
	/// check has refused and holds STEAM_ERROR; the title panel is shown as it would be past the check. Where the
	/// test's own Steam client owns the game, the check passes and the title is left to open by itself.</summary>
	public static void Title()
	{
		Engine.Reset();
		Engine.AddScene(1, Host.Boot.introLevelName, Host.Boot.TitleScene);
		Engine.AddScene(2, "__bestiary", Loaded);
		Engine.BuildScene(() =>
		{
			UI(true);
			Achievements();
			Host.Boot.TitleScene();
			CampaignMap.instance.levels = new CampaignMap.LevelPin[] { Pin("Tutorial", "Tutorial", null, false, false) };
			HintManager hints = Find<HintManager>();
			hints.hints = new string[] { "HINT 1" };
			hints.introProfiles = new HintManager.IntroProfile[] { new HintManager.IntroProfile { name = "PROFILE 1" } };
		});
		Engine.Step();
		if (SteamManager.CheckForValidSteam()) return;
		Assert.Equal(NNMODE.STEAM_ERROR, NNManager.instance.mode);
		NNTitle.instance.Show();
	}

	/// <summary>A scene that a level load reaches: of the managers every game scene holds, those the load still uses.</summary>
	public static void Loaded()
	{
		Make("ObjectManager").AddComponent<ObjectManager>().prefabSkin = new GUISkin();
		Make("CampaignMap").AddComponent<CampaignMap>();
	}

	/// <summary>The managers every game scene holds that a scene's frames and the GUI reach: the object manager, the
	/// GUI manager with its curves, the cursor and the main camera, orbiting.</summary>
	public static GameGUIManager Managers()
	{
		Make("ObjectManager").AddComponent<ObjectManager>().prefabSkin = new GUISkin();
		Make("PerformanceManager").AddComponent<PerformanceManager>();
		Make("CustomCursor").AddComponent<CustomCursor>();
		GameObject camera = Make("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<SetCameraFX>();
		camera.AddComponent<MouseOrbitAndZoomCamera>();
		GameGUIManager gui = Make("GameGUIManager").AddComponent<GameGUIManager>();
		gui.infoButtonShrinkCurve = gui.bar2IconBarScale = gui.bar2IconIconScale = gui.icon2BarBarScale = gui.icon2BarIconScale = AnimationCurve.Linear(0f, 1f, 0.25f, 0f);
		return gui;
	}

	/// <summary>The spider's customising, with one colour and one decal.</summary>
	public static void Customise()
	{
		CustomiseManager customise = Make("CustomiseManager").AddComponent<CustomiseManager>();
		customise.spiderColours = new CustomiseManager.SpiderColour[] { new CustomiseManager.SpiderColour { name = "green", color = Color.green } };
		customise.spiderDecals = new CustomiseManager.SpiderDecal[] { new CustomiseManager.SpiderDecal { name = "plain" } };
	}

	/// <summary>The managers of a scene with the pause menu.</summary>
	public static GameGUIManager Build()
	{
		GameGUIManager gui = Managers();
		gui.clickSound = gui.clickSoundHeavy = gui.failClickSound = new AudioClip("click", 0.1f);
		Make("ResearchResourceManager").AddComponent<ResearchResourceManager>();
		Make("LevelManager").AddComponent<LevelManager>();
		Make("Analytics").AddComponent<Analytics>();
		Make("Countly").AddComponent<Countly>();
		CampaignMap map = Make("CampaignMap").AddComponent<CampaignMap>();
		map.levels = new CampaignMap.LevelPin[] { Pin("first level", "level one", ""), Pin("second level", "level two", "level one") };
		Make("Level").AddComponent<Level>();
		Music();
		Make("DialogueManager").AddComponent<DialogueManager>();
		Make("GameEventManager").AddComponent<GameEventManager>();
		Make("SoundManager").AddComponent<SoundManager>();
		// A robot of the scene: GameGUIManager sorts Stats.allStats every second, and that list is made by the
		// first Stats that wakes.
		Make("Robot").AddComponent<Stats>().isEnemy = false;
		return gui;
	}

	/// <summary>Makes the UI root where there is none yet, registers the scene (the managers and what `more`
	/// builds) under the level name (the level select unless another is given) and loads it, as the game loads a
	/// level.</summary>
	public static GameGUIManager Load(Action more = null, int index = 1, string levelName = levelSelect)
	{
		if (NNManager.instance == null) Engine.BuildScene(() => UI());
		GameGUIManager gui = null;
		Engine.AddScene(index, levelName, () => { gui = Build(); if (more != null) more(); });
		Application.LoadLevel(index);
		Engine.Step();
		Engine.Step();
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

	/// <summary>A campaign level as the scene file holds it: its name, its scene's, the level it needs and, unless left
	/// out, its challenge and nightmare scenes (named after its scene); its lists empty.</summary>
	public static CampaignMap.LevelPin Pin(string name, string levelName, string requirement, bool challenge = true, bool nightmare = true)
	{
		string[] none = new string[0];
		return new CampaignMap.LevelPin
		{
			name = name, levelName = levelName, requirementName = requirement, secretLevelName = "",
			challengeLevelName = challenge ? levelName + " challenge" : "", nightmareLevelName = nightmare ? levelName + " nightmare" : "",
			researchToFind = none, nodulesToHeal = none, speciesInLevel = none, speciesInChallenge = none, speciesInNightmare = none
		};
	}

	/// <summary>A turret research item.</summary>
	public static Research Research(string name, string parent, int cost, bool free = false)
	{
		return new Research { name = name, parent = parent, cost = cost, freeResearchGivenAtStart = free, category = global::Research.Category.TURRET, additionalRequirements = new string[0] };
	}

	/// <summary>Sets the research of the scene's manager (before it wakes): one category, of turrets.</summary>
	public static void Researchable(params Research[] items)
	{
		ResearchResourceManager research = Find<ResearchResourceManager>();
		research.categories = new ResearchResourceManager.ResearchCategory[] { new ResearchResourceManager.ResearchCategory { name = "turrets", category = global::Research.Category.TURRET } };
		research.researchable = items;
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
}
