// The scenes that the start builds, as the engine would load them from the game's scene files: only the objects
// that Loader's Awake/Start, the title scene's Awake/Start and what they call need, with the inspector fields that
// the code dereferences. The game's art is not here: clips, textures and skins are blank placeholders.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class Boot
	{
		public const string introLevelName = "_intro";

		/// <summary>The address of the game data server; a setting that points at this machine.</summary>
		public static string server = "http://127.0.0.1:8089/";

		static NNManager.ModeChangeEvent modeListener;

		/// <summary>Registers the scenes and builds scene 0, as the engine does when the game starts.</summary>
		public static void Start(NNManager.ModeChangeEvent onModeChange)
		{
			modeListener = onModeChange;
			Engine.AddScene(0, "_loader", BootScene);
			Engine.AddScene(1, introLevelName, TitleScene);
			Engine.BuildScene(BootScene);
		}

		/// <summary>Runs the frame loop until the game quits; returns the frames run.</summary>
		public static int RunUntilQuit(int maxFrames)
		{
			int frames = 0;
			while (!Engine.quitRequested && frames < maxFrames)
			{
				Engine.Step();
				frames++;
			}
			return frames;
		}

		/// <summary>The start's own listener on the UI root: hands each NNManager mode change and the
		/// loading progress to the start as they happen.</summary>
		public class ModeListener : MonoBehaviour
		{
			float shownProgress = -1f;

			void Awake()
			{
				if (modeListener != null) NNManager.instance.onModeChange += modeListener;
			}

			void Update()
			{
				if (NNLoader.instance == null || !NNLoader.instance.childToHide.activeInHierarchy || NNLoader.instance.blissProgressBar.fillAmount == shownProgress) return;
				shownProgress = NNLoader.instance.blissProgressBar.fillAmount;
				Debug.Log("Loading " + Mathf.RoundToInt(shownProgress * 100f) + "%");
			}
		}

		static GameObject Make(string name, Transform parent)
		{
			GameObject go = new GameObject(name);
			if (parent != null) go.transform.parent = parent;
			return go;
		}

		static Animation Clips(GameObject go, params AnimationClip[] clips)
		{
			Animation anim = go.AddComponent<Animation>();
			foreach (AnimationClip c in clips) anim.AddClip(c, c.name);
			anim.clip = clips[0];
			return anim;
		}

		/// <summary>Scene 0: the Loader and its UI container prefab (NNManager with the boot and title panels).</summary>
		public static void BootScene()
		{
			Loader loader = Make("Loader", null).AddComponent<Loader>();
			loader.UIContainerPrefab = UIContainer();
		}

		/// <summary>The UI root prefab: NNManager and the panels that the boot and the title show.</summary>
		public static GameObject UIContainer()
		{
			GameObject root = Make("UI Root", null);
			Engine.Prefab(root);
			root.AddComponent<NNManager>();
			root.AddComponent<ModeListener>();

			NNLoader loader = Make("NNLoader", root.transform).AddComponent<NNLoader>();
			loader.up = new AnimationClip("loader up", 0.5f);
			loader.down = new AnimationClip("loader down", 0.5f);
			loader.childToHide = Make("Loader Panel", loader.transform);
			loader.anim = Clips(loader.childToHide, loader.up, loader.down);
			loader.blissProgressBar = Make("Progress", loader.childToHide.transform).AddComponent<UISprite>();

			NNTitle title = Make("NNTitle", root.transform).AddComponent<NNTitle>();
			title.showModes = new List<NNMODE> { NNMODE.TITLE };
			title.root = Make("Title Panel", title.transform);
			title.showClip = new AnimationClip("title show", 0.5f);
			title.hideClip = new AnimationClip("title hide", 0.5f);
			Clips(title.root, title.showClip, title.hideClip);
			title.playButton = Make("Play", title.root.transform);

			NNDiamond diamond = Make("NNDiamond", root.transform).AddComponent<NNDiamond>();
			diamond.show = new AnimationClip("diamond show", 0.5f);
			diamond.anim = Clips(Make("Diamond Panel", diamond.transform), diamond.show);
			diamond.diamonds = Make("Diamonds", diamond.anim.transform).AddComponent<UILabel>();

			NNSettingsButton settings = Make("NNSettingsButton", root.transform).AddComponent<NNSettingsButton>();
			settings.root = Make("Settings Button", settings.transform);
			Clips(settings.root, new AnimationClip("settings show", 0.25f));

			NNSteamError error = Make("NNSteamError", root.transform).AddComponent<NNSteamError>();
			error.showModes = new List<NNMODE> { NNMODE.STEAM_ERROR };
			return root;
		}

		/// <summary>Scene 1, the title: IntroScene and the managers that its Awake and Start use.</summary>
		public static void TitleScene()
		{
			Make("ObjectManager", null).AddComponent<ObjectManager>().prefabSkin = new GUISkin();
			Make("PerformanceManager", null).AddComponent<PerformanceManager>();
			Make("ResearchResourceManager", null).AddComponent<ResearchResourceManager>();
			Make("Analytics", null).AddComponent<Analytics>();
			WebSocialConfig config = Make("WebSocialConfig", null).AddComponent<WebSocialConfig>();
			config.server = server;
			Make("SteamManager", null).AddComponent<SteamManager>();
			LevelManager levels = Make("LevelManager", null).AddComponent<LevelManager>();
			levels.introLevelName = introLevelName;
			Make("CampaignMap", null).AddComponent<CampaignMap>();
			Make("Level", null).AddComponent<Level>();
			GameGUIManager gui = Make("GameGUIManager", null).AddComponent<GameGUIManager>();
			gui.infoButtonShrinkCurve = gui.bar2IconBarScale = gui.bar2IconIconScale = gui.icon2BarBarScale = gui.icon2BarIconScale = AnimationCurve.Linear(0f, 1f, 0.25f, 0f);
			CustomiseManager customise = Make("CustomiseManager", null).AddComponent<CustomiseManager>();
			customise.spiderColours = new CustomiseManager.SpiderColour[] { new CustomiseManager.SpiderColour { name = "green", color = Color.green } };
			customise.spiderDecals = new CustomiseManager.SpiderDecal[] { new CustomiseManager.SpiderDecal { name = "plain" } };
			Make("LoginRegisterManager", null).AddComponent<LoginRegisterManager>();
			Make("HintManager", null).AddComponent<HintManager>();

			GameObject camera = Make("Main Camera", null);
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<SetCameraFX>();
			camera.AddComponent<MouseOrbitAndZoomCamera>();
			Make("Countly", null).AddComponent<Countly>();
			Make("CustomCursor", null).AddComponent<CustomCursor>();

			IntroScene intro = Make("IntroScene", null).AddComponent<IntroScene>();
			intro.sceneObjectContainer = Make("Scene Objects", null);
			GameObject titleObject = Make("Title", null);
			Clips(titleObject, new AnimationClip("show", 1f), new AnimationClip("hide", 1f));
			titleObject.AddComponent<AudioSource>();
			intro.title = titleObject.AddComponent<TitleAnimation>();
		}
	}
}
