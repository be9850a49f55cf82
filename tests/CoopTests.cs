// Co-op and chat on the Photon stand-in (a room server on this machine: only the local player is ever in a room,
// RPCs to Others reach nobody, callbacks come on the next frame): NetworkManager connecting, creating and joining
// games, CanJoinRoom and KickPlayer, a remote level load reaching LevelManager, and chat from NNChat's input.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoopTests : EngineTest
{
	NetworkManager network;
	NNChat chat;

	public CoopTests()
	{
		WebSocial.instance.SetGuestLogin("Ana");
		Engine.AddScene(2, "forest1", () => { });
		Engine.BuildScene(() =>
		{
			GameObject ui = ChatUI();
			NNListCreateCoop lobby = Make("NNListCreateCoop", ui.transform).AddComponent<NNListCreateCoop>();
			lobby.childToHide = Make("Lobby Panel", lobby.transform);
			NNDefeat defeat = Make("NNDefeat", ui.transform).AddComponent<NNDefeat>();
			defeat.root = Make("Defeat Panel", defeat.transform);
			defeat.root.AddComponent<Animation>().clip = new AnimationClip("defeat show", 0.25f);
			Make("NNDialogue", ui.transform).AddComponent<NNDialogue>().blurer = Make("Blur", ui.transform);
			Make("NNBack", ui.transform).AddComponent<NNBack>().root = Make("Back Button", ui.transform);
			Make("NNSnapshot", ui.transform).AddComponent<NNSnapshot>().root = Make("Snapshot", ui.transform);

			GameObject manager = Make("NetworkManager");
			manager.AddComponent<PhotonView>().viewID = 1;
			network = manager.AddComponent<NetworkManager>();
			Make("WebSocialConfig").AddComponent<WebSocialConfig>();
			Make("Analytics").AddComponent<Analytics>();
			Make("LevelManager").AddComponent<LevelManager>();
			// LevelManager.LoadLevel reads GameGUIManager, whose Awake, Start and frames need these title-scene managers.
			Make("ObjectManager").AddComponent<ObjectManager>().prefabSkin = new GUISkin();
			Make("PerformanceManager").AddComponent<PerformanceManager>();
			Make("Level").AddComponent<Level>();
			Make("ResearchResourceManager").AddComponent<ResearchResourceManager>();
			GameObject camera = Make("Main Camera");
			camera.AddComponent<Camera>();
			camera.AddComponent<SetCameraFX>();
			camera.AddComponent<MouseOrbitAndZoomCamera>();
			Make("CustomCursor").AddComponent<CustomCursor>();
			GameGUIManager gui = Make("GameGUIManager").AddComponent<GameGUIManager>();
			gui.infoButtonShrinkCurve = gui.bar2IconBarScale = gui.bar2IconIconScale = gui.icon2BarBarScale = gui.icon2BarIconScale = AnimationCurve.Linear(0f, 1f, 0.25f, 0f);
		});
		chat = NNChat.instance;
		Engine.Step();
	}

	/// <summary>The UI root with the chat panel as NNChat and ChatManager use it, and the ChatManager.</summary>
	internal static GameObject ChatUI()
	{
		GameObject ui = (GameObject)UnityEngine.Object.Instantiate(Host.Boot.UIContainer());
		NNChat chat = Make("NNChat", ui.transform).AddComponent<NNChat>();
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
		chat.tabListParent = Make("Tabs", chat.root.transform).AddComponent<UIGrid>();
		chat.ingameTab = Make("In-game Tab", chat.tabListParent.transform).AddComponent<NNIRCTab>();
		chat.ingameTab.bm = chat.ingameTab.gameObject.AddComponent<UIButtonMessage>();
		chat.chatTextList = Make("Chat Text", chat.root.transform).AddComponent<UITextList>();
		chat.chatTextList.textLabel = chat.chatTextList.gameObject.AddComponent<UILabel>();
		GameObject input = Make("Chat Input", chat.root.transform);
		input.AddComponent<UIInput>().eventReceiver = chat.gameObject;
		chat.chatInput = input.AddComponent<ChatInput>();
		GameObject hover = Make("Hover Chat", ui.transform);
		hover.AddComponent<UILabel>();
		chat.ingameHoverChat = hover.AddComponent<NNCopyMessage>();
		chat.ingameHoverChat.transparencyTween = hover.AddComponent<TweenAlpha>();
		Make("ChatManager").AddComponent<ChatManager>();
		return ui;
	}

	static void Frames(Func<bool> done)
	{
		Assert.True(Engine.RunUntil(done, 20));
	}

	/// <summary>Connects and creates a game, as the co-op menu does, until the game's callback comes.</summary>
	void HostGame()
	{
		network.Connect();
		Frames(() => NetworkManager.connected && !NetworkManager.connecting);
		bool created = false;
		network.CreateGame(() => created = true, null);
		Frames(() => created);
	}

	[Fact]
	public void ConnectCreateAGameLeaveItAndJoinOnlyARoomThatExists()
	{
		network.Connect();
		Frames(() => NetworkManager.connected && !NetworkManager.connecting);
		Assert.Equal("Ana", PhotonNetwork.player.name);
		Assert.Equal("", PhotonNetwork.player.customProperties["spiderColour"]);

		bool created = false, failed = false;
		network.CreateGame(() => created = true, () => failed = true);
		Frames(() => created);
		Room room = PhotonNetwork.room;
		Assert.StartsWith("Ana - NetworkManager - ", room.name);
		Assert.Equal("|Ana|", room.customProperties["playerNames"]);
		Assert.Equal("1", room.customProperties["networkRPCID"]);
		Assert.True(NetworkManager.isMaster);
		Assert.True(NNManager.instance.isOnline);
		Assert.Equal("Connected", NetworkManager.chatMessages[0].message);

		network.LeaveRoom();
		Frames(() => network.availableRooms.Count > 0);
		Assert.Equal(room.name, network.availableRooms[0].name);

		bool joined = false;
		network.JoinRoom("Nobody - NetworkManager - 10:00:00", () => joined = true, () => failed = true);
		Frames(() => failed);
		Assert.False(joined);
		Assert.False(NetworkManager.joining);
		Assert.Null(PhotonNetwork.room);

		network.JoinRoom(room.name, () => joined = true, null);
		Frames(() => joined);
		Assert.Same(room, PhotonNetwork.room);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void CanJoinRoomRefusesAFullInviteOnlyOrBannedRoomAndKickBansThePlayer()
	{
		HostGame();
		Room room = PhotonNetwork.room;
		PhotonPlayer bo = new PhotonPlayer(false, 2, "Bo"), cy = new PhotonPlayer(false, 3, "Cy");
		Assert.True(network.CanJoinRoom(bo, room));

		RoomInfo full = new RoomInfo("full");
		full.playerCountField = full.maxPlayersField = 4;
		full.customPropertiesField["inviteOnly"] = "no";
		full.customPropertiesField["banned"] = "";
		Assert.False(network.CanJoinRoom(bo, full));

		ChatManager.instance.SetLock(true);
		Assert.Equal("yes", room.customProperties["inviteOnly"]);
		Assert.False(network.CanJoinRoom(bo, room));
		ChatManager.instance.SetLock(false);

		network.KickPlayer(bo);
		Assert.Equal("|Bo|", room.customProperties["banned"]);
		Assert.False(network.CanJoinRoom(bo, room));
		Assert.True(network.CanJoinRoom(cy, room));
		Assert.False(NetworkManager.kickedFromServer);
	}

	[Fact]
	public void ARemoteLevelLoadReachesLevelManagerOnTheClientOnly()
	{
		HostGame();
		network.LoadRemoteLevel("forest1", false);
		Assert.Equal("forest1", PhotonNetwork.room.customProperties["level"]);
		Assert.True(NetworkManager.waitingForPlayerLoad);
		Assert.False(LevelManager.instance.loadingLevel);

		// What a client's PUN does on the master's RPC, which the stand-in sends to no one.
		network.RPCLoadRemoteLevel("forest1", false, true);
		Assert.True(LevelManager.instance.loadingLevel);
		Assert.True(LevelManager.instance.restartingLevel);
		Assert.False(PhotonNetwork.isMessageQueueRunning);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "forest1", 200));
	}

	/// <summary>Enter opens the chat, the line is typed, Enter sends it.</summary>
	void Say(string line)
	{
		if (!UICamera.inputHasFocus) Tap(KeyCode.Return);
		chat.chatInput.GetComponent<UIInput>().text = line;
		Tap(KeyCode.Return);
	}

	[Fact]
	public void ASubmittedLineShowsInTheChatAndGoesToTheOthersAndAnEmptyLineGoesNowhere()
	{
		HostGame();
		ChatManager.instance.ShowChatUI();
		Engine.RunFor(0.5f);

		Say("hello team");
		Say("");
		Say("ready?");

		Assert.Equal("Ana: hello team\nAna: ready?", chat.chatTextList.textLabel.text);
		Assert.Equal("", chat.chatInput.GetComponent<UIInput>().text);
		// SendChat keeps each line and sends RPCChat to Others: no one else is in the room, so it never runs here.
		Assert.Equal(new[] { "Connected", "hello team", "ready?" }, NetworkManager.chatMessages.ConvertAll(c => c.message).ToArray());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AReceivedLineIsShownWithTheListedWordsMasked()
	{
		HostGame();
		PhotonPlayer bo = new PhotonPlayer(false, 2, "Bo");

		// What PUN does when Bo's SendChat arrives.
		network.RPCChat("Oh SHIT, a bitch of a wave", new PhotonMessageInfo(bo));

		Assert.Equal("Bo: Oh ****, a ***** of a wave", chat.chatTextList.textLabel.text);
		Assert.Equal("Bo", NetworkManager.chatMessages[NetworkManager.chatMessages.Count - 1].senderName);
	}
}
