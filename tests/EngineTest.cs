// The tests' shared start: each test begins on a fresh engine stand-in, with PlayerPrefs in a folder of its own and
// the statics the game keeps across scenes (and earlier tests leave set) as a fresh start of the game has them; the
// tests run one at a time because the engine is static. Also the helpers every test uses: Make, Find, Click, Tap, Press.
using System;
using System.IO;
using System.Reflection;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
	protected readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	readonly TextWriter console = Console.Out;
	static readonly string[] homeNames = { "HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME" };
	string[] savedHome;

	protected EngineTest()
	{
		PhotonNetwork.Disconnect();
		PhotonNetwork.isMessageQueueRunning = true;
		Engine.Reset();
		PlayerPrefs.UseFolder(folder);
		PlayerPrefs.DeleteAll();
		Restart();
		NetworkManager.connecting = NetworkManager.joining = NetworkManager.waitingForPlayerLoad = false;
		// A level's players stay listed after it is gone; the level select's Level would count them as all dead.
		Player.players.Clear();
		Player.me = null;
		// Set by the manager's Awake and never cleared: a destroyed one would still take the awards.
		AchievementManager.instance = null;
		XInput.disableGamepad = false;
		XInput.currentInputType = XInput.InputType.MOUSE;
		XGUI.selectIndex = 0;
		XGUI.menuSelect = false;
		GameGUIManager.currentResolution = new Resolution();
		SetCameraFX.SetBlur(false);
		// No Steam client runs until the test starts one, and SteamManager's statics are a fresh game's.
		SteamClient.running = null;
		typeof(SteamManager).GetProperty("SteamInterface").SetValue(null, null);
		typeof(SteamManager).GetField("quitting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		typeof(SteamManager).GetField("lobbyID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, SteamID.Invalid);
		SteamManager.autoJoinLobby = null;
		// The room events that a SteamManager subscribes to, once a game.
		foreach (EventInfo e in typeof(NetworkManager).GetEvents(BindingFlags.Public | BindingFlags.Static))
			typeof(NetworkManager).GetField(e.Name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public virtual void Dispose()
	{
		PhotonNetwork.Disconnect();
		Engine.Reset();
		Console.SetOut(console);
		if (savedHome != null)
			for (int i = 0; i < homeNames.Length; i++) Environment.SetEnvironmentVariable(homeNames[i], savedHome[i]);
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}

	/// <summary>A fresh platform, as after the game starts again: WebSocial (the active platform, its guest login
	/// off) and the game's prefs, which its Steam provider keeps in memory, start from the Steam cloud's file, empty
	/// where no client runs.</summary>
	protected static void Restart()
	{
		typeof(WebSocial).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Social.Active = WebSocial.instance;
		WebSocial.guestLogin = false;
		typeof(XPlayerPrefs).GetField("_provider", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>Moves the player's home folder (pictures, application data) to the test's folder, with these
	/// subfolders, until the test ends.</summary>
	protected void Home(params string[] subfolders)
	{
		savedHome = Array.ConvertAll(homeNames, Environment.GetEnvironmentVariable);
		foreach (string sub in subfolders) Directory.CreateDirectory(Path.Combine(folder, sub));
		foreach (string name in homeNames) Environment.SetEnvironmentVariable(name, name == "HOME" ? folder : null);
	}

	/// <summary>A GameObject of the scene being built, placed at its parent's origin when it has one, as a scene
	/// file places a child.</summary>
	public static GameObject Make(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent == null) return go;
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		return go;
	}

	/// <summary>The scene's object of this type (one of a scene being built, before it wakes, too).</summary>
	public static T Find<T>() where T : UnityEngine.Object
	{
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	/// <summary>A click as the UI camera sends it.</summary>
	protected static void Click(GameObject button)
	{
		button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>A key held down for one frame (and let go in the next).</summary>
	protected static void Tap(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.Step();
	}

	/// <summary>An input button held down for one frame (and let go in the next).</summary>
	protected static void Tap(string button)
	{
		Input.SetButton(button, true);
		Engine.Step();
		Input.SetButton(button, false);
		Engine.Step();
	}

	/// <summary>Presses the GUI control with this text in the next frame's OnGUI.</summary>
	protected static void Press(string text)
	{
		GUI.Press(text);
		Engine.Step();
	}
}
