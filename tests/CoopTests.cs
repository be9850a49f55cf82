// Co-op and chat on the Photon stand-in (a room server on this machine: only the local player is ever in a room,
// RPCs to Others reach nobody, callbacks come on the next frame): NetworkManager connecting, creating and joining
// games, CanJoinRoom and KickPlayer (only the master's kick counts), a remote level load reaching LevelManager, and
// chat from NNChat's input; and co-op through the test's own Steam client: a game's lobby, the invite overlay, and a
// friend's invite joined.
using System;
using ManagedSteam;
using ManagedSteam.SteamTypes;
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
			Transform ui = Scenes.UI(true);
			NNListCreateCoop lobby = Make("NNListCreateCoop", ui).AddComponent<NNListCreateCoop>();
			lobby.childToHide = Make("Lobby Panel", lobby.transform);
			GameObject manager = Make("NetworkManager");
			manager.AddComponent<PhotonView>().viewID = 1;
			network = manager.AddComponent<NetworkManager>();
			Make("WebSocialConfig").AddComponent<WebSocialConfig>();
			Make("Analytics").AddComponent<Analytics>();
			Make("LevelManager").AddComponent<LevelManager>();
			// LevelManager.LoadLevel reads GameGUIManager, whose Awake, Start and frames need these title-scene managers.
			Scenes.Managers();
			Make("Level").AddComponent<Level>();
			Make("ResearchResourceManager").AddComponent<ResearchResourceManager>();
		});
		chat = NNChat.instance;
		Engine.Step();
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

		// What PUN does when Bo, who is not the master, sends Cy a kick: Cy stays.
		network.RPCKick(new PhotonMessageInfo(bo));
		Assert.False(NetworkManager.kickedFromServer);
		Assert.Same(room, PhotonNetwork.room);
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
	public void TheOpenButtonFocusesTheChatWhichThenOpensAgainEachTimeItIsShown()
	{
		HostGame();
		// The co-op panel as the campaign map shows it, not the level's chat-only one.
		ChatManager.instance.SetInGame(false);
		ChatManager.instance.ShowChatUI();
		Engine.RunFor(0.5f);

		chat.SendMessage("Open");
		Assert.True(UICamera.inputHasFocus);
		chat.Hide();
		Engine.RunFor(0.5f);
		chat.Show();
		Engine.RunFor(0.5f);
		Assert.True(chat.CLOSEButton.activeSelf);
	}

	[Fact]
	public void AReceivedLineIsShownWithTheListedWordsMasked()
	{
		HostGame();
		PhotonPlayer bo = new PhotonPlayer(false, 2, "Bo");

		// What PUN does when Bo's SendChat arrives.
		network.RPCChat("Oh SHIT, a bitch of a wave, holy shit", new PhotonMessageInfo(bo));

		Assert.Equal("Bo: Oh ****, a ***** of a wave, holy ****", chat.chatTextList.textLabel.text);
		Assert.Equal("Bo", NetworkManager.chatMessages[NetworkManager.chatMessages.Count - 1].senderName);
	}

	/// <summary>The title scene with the network manager and the co-op and Steam invite panels that co-op uses.</summary>
	/// <summary>The network manager that every scene of a game holds.</summary>
	static void Network()
	{
		GameObject manager = Make("NetworkManager");
		manager.AddComponent<PhotonView>().viewID = 1;
		manager.AddComponent<NetworkManager>();
	}

	static void SteamTitle()
	{
		Scenes.Title();
		Engine.AddScene(1, Host.Boot.introLevelName, () => { Host.Boot.TitleScene(); Network(); });
		Engine.BuildScene(() =>
		{
			Network();
			Transform ui = NNManager.instance.transform;
			NNListCreateCoop lobby = Make("NNListCreateCoop", ui).AddComponent<NNListCreateCoop>();
			lobby.childToHide = Make("Lobby Panel", lobby.transform);
			lobby.createJoinList = Make("List", lobby.childToHide.transform);
			lobby.connecting = Make("Connecting", lobby.childToHide.transform);
			lobby.cantConnect = Make("Can't Connect", lobby.childToHide.transform);
			lobby.anim = lobby.childToHide.AddComponent<Animation>();
			lobby.anim.AddClip(new AnimationClip(lobby.clipAppear = "appear", 0.25f), "appear");
			lobby.anim.AddClip(new AnimationClip(lobby.clipDisappear = "disappear", 0.25f), "disappear");
			GameObject panel = Make("NNSteamInvite", ui);
			NNSteamInvite invite = panel.AddComponent<NNSteamInvite>();
			invite.picture = Make("Avatar", panel.transform).AddComponent<UITexture>();
			invite._name = Make("Name", panel.transform).AddComponent<UILabel>();
			invite.testLobbyID = Make("Lobby", panel.transform).AddComponent<UILabel>();
			invite.anim = panel.AddComponent<Animation>();
			invite.anim.AddClip(invite.anim.clip = new AnimationClip("invite", 0.25f), "invite");
			invite.sound = new AudioClip("invite", 0.5f);
		});
	}

	[Fact]
	public void ThroughSteamAGamesLobbyTakesInvitesAndAFriendsInviteJoinsTheirLobbyAndRoomFromTheTitleAndALevel()
	{
		SteamClient client = SteamClient.Start(76561190000000007, "Tess");
		client.bought[480] = DateTime.UtcNow;
		SteamTitle();

		// The invite button before there is a game: it connects, creates one, and opens the overlay on its lobby,
		// which carries the room's name while the room carries the lobby's id.
		SteamManager.instance.CreateInviteDialogue();
		Frames(() => client.inviteOverlay != SteamID.Invalid);
		Room room = PhotonNetwork.room;
		SteamClient.Lobby lobby = client.lobbies[client.inviteOverlay.AsUInt64];
		Assert.Equal(room.name, lobby.data["photonRoomName"]);
		Assert.Equal(lobby.id.AsUInt64.ToString(), room.customProperties["steam"]);
		// Pressed in the game, it opens the overlay on that lobby at once.
		client.inviteOverlay = SteamID.Invalid;
		SteamManager.instance.CreateInviteDialogue();
		Assert.Equal(lobby.id, client.inviteOverlay);
		// Leaving the room leaves the lobby, which closes with no one in it.
		NetworkManager.instance.LeaveRoom();
		Frames(() => !client.lobbies.ContainsKey(lobby.id.AsUInt64));

		// Kim invites Tess to Kim's lobby, whose game is the room left above (which the server still lists).
		SteamClient.Friend kim = client.AddFriend(76561190000000008, "Kim");
		kim.avatarWidth = kim.avatarHeight = 2;
		kim.avatar = new byte[] { 255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255, 255, 255, 128 };
		SteamClient.Lobby kims = client.CreateLobby(kim.id);
		kims.data["photonRoomName"] = room.name;
		client.Invite(kim, kims);
		NNSteamInvite invite = NNSteamInvite.instance;
		Frames(() => invite.gameObject.activeSelf);
		Assert.Equal("Kim", invite._name.text);
		// The avatar's top row (red, green) is the texture's upper row.
		Texture2D avatar = (Texture2D)invite.picture.mainTexture;
		Assert.Equal(new Color[] { Color.blue, new Color(1f, 1f, 1f, 128 / 255f), Color.red, Color.green }, avatar.pixels);

		// Join from the title: into Kim's lobby, then its room.
		invite.SendMessage("OnJoin");
		Frames(() => PhotonNetwork.room != null && !NetworkManager.joining);
		Assert.Same(room, PhotonNetwork.room);
		Assert.Contains(client.user, kims.members);

		// From a level played alone, joining an invite goes back to the title and joins from there.
		NetworkManager.instance.LeaveRoom();
		Engine.AddScene(3, "forest1", () =>
		{
			Scenes.Loaded();
			Network();
			Make("Analytics").AddComponent<Analytics>();
			GameObject camera = Make("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
		});
		Application.LoadLevel(3);
		Engine.Step();
		client.Invite(kim, kims);
		Frames(() => invite.gameObject.activeSelf);
		invite.SendMessage("OnJoin");
		Assert.True(Engine.RunUntil(() => Application.loadedLevel == 1 && PhotonNetwork.room != null, 200));
		Assert.Same(room, PhotonNetwork.room);
		Assert.Empty(Engine.exceptions);
	}
}
