// Stand-in for PUN classic's PhotonNetwork: a plain room server that keeps everything on this machine.
// - Before connecting the game runs single-player: connected is false, there is no room, and PhotonNetwork.player
//   is the local player (ID 1). isMasterClient is true only in a room whose master the local player is.
// - Connect/ConnectUsingSettings connect at once; Disconnect disconnects at once (leaving the room first).
//   CreateRoom/JoinRoom make or enter a room of the local room list at once, with the local player as master client;
//   LeaveRoom leaves it; the room stays listed, empty, and can be joined again until a new room takes its name.
// - The callbacks the real server's answers cause (OnConnectedToPhoton, OnJoinedLobby, OnCreatedRoom, OnJoinedRoom,
//   OnPhotonCreateRoomFailed, OnPhotonJoinRoomFailed, OnLeftRoom, OnDisconnectedFromPhoton) are sent as messages to
//   every GameObject with an active MonoBehaviour by PhotonHandler on the next frame, while isMessageQueueRunning.
// - View IDs: AllocateViewID gives IDs in the local player's range (ID * MAX_VIEW_IDS + 1 ...), AllocateSceneViewIDs
//   in the scene range (1 ... MAX_VIEW_IDS - 1), never one a live view has.
// - time is the server clock: seconds, following the engine's real-time clock and never going back.
// - No other player ever exists, so there is nothing to send, no buffered RPC anyone could receive, and no ping.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	public const int MAX_VIEW_IDS = 1000;

	public static readonly PhotonPlayer player = new PhotonPlayer(true, 1, string.Empty);

	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

	public static ServerSettings PhotonServerSettings = new ServerSettings();

	/// <summary>Sends per second and serializations per second; the game reads them to pace its interpolation.</summary>
	public static int sendRate = 20;
	public static int sendRateOnSerialize = 10;
	public static int unreliableCommandsLimit = 10;

	/// <summary>While false, queued callbacks wait (the game pauses them while a level loads).</summary>
	public static bool isMessageQueueRunning = true;

	public static bool autoCleanUpPlayerObjects = true;

	static bool connectedFlag;
	static Room currentRoom;
	static readonly List<Room> rooms = new List<Room>();
	static readonly HashSet<int> allocatedIds = new HashSet<int>();
	static readonly Dictionary<int, int> lastAllocated = new Dictionary<int, int>();
	static double clockBase;
	static float lastRealTime;

	public static bool connected { get { return connectedFlag; } }

	public static ConnectionState connectionState
	{
		get { return connectedFlag ? ConnectionState.Connected : ConnectionState.Disconnected; }
	}

	/// <summary>The room the local player is in, or null.</summary>
	public static Room room { get { return currentRoom; } }

	public static bool isMasterClient
	{
		get { return currentRoom != null && currentRoom.master == player; }
	}

	/// <summary>The master client of the current room, or null outside a room.</summary>
	public static PhotonPlayer masterClient
	{
		get { return currentRoom != null ? currentRoom.master : null; }
	}

	/// <summary>The players in the room; outside a room the local player alone.</summary>
	public static PhotonPlayer[] playerList
	{
		get { return currentRoom != null ? currentRoom.players.ToArray() : new PhotonPlayer[] { player }; }
	}

	/// <summary>The other players in the room: there never are any.</summary>
	public static PhotonPlayer[] otherPlayers
	{
		get
		{
			List<PhotonPlayer> others = new List<PhotonPlayer>();
			if (currentRoom != null)
				foreach (PhotonPlayer p in currentRoom.players)
					if (p != player) others.Add(p);
			return others.ToArray();
		}
	}

	/// <summary>The server clock in seconds: the engine's real-time clock, kept going forward across engine resets.</summary>
	public static double time
	{
		get
		{
			float now = Time.realtimeSinceStartup;
			if (now < lastRealTime) clockBase += lastRealTime;
			lastRealTime = now;
			return clockBase + now;
		}
	}

	/// <summary>The round trip to the room server in milliseconds: it is on this machine.</summary>
	public static int GetPing()
	{
		return 0;
	}

	public static void FetchServerTimestamp()
	{
		// time is read from the local server's clock each time, so there is no timestamp to fetch.
	}

	// ------------------------------------------------------------------ connecting

	public static void ConnectUsingSettings(string gameVersion)
	{
		Open();
	}

	public static void Connect(string serverAddress, int port, string appID, string gameVersion)
	{
		Open();
	}

	// The server is on this machine: any address, port, application id and game version reach it.
	static void Open()
	{
		if (connectedFlag)
		{
			Debug.LogWarning("Connect() failed: already connected.");
			return;
		}
		connectedFlag = true;
		Send("OnConnectedToPhoton");
		SendJoinedLobby();
	}

	public static void Disconnect()
	{
		if (!connectedFlag) return;
		if (currentRoom != null) LeaveCurrentRoom();
		connectedFlag = false;
		Send("OnDisconnectedFromPhoton");
	}

	// ------------------------------------------------------------------ rooms

	/// <summary>The rooms the lobby lists: the visible local rooms, with their lobby-listed properties. Empty offline.</summary>
	public static RoomInfo[] GetRoomList()
	{
		List<RoomInfo> list = new List<RoomInfo>();
		if (!connectedFlag) return list.ToArray();
		foreach (Room r in rooms)
			if (r.visible) list.Add(r.LobbyEntry());
		return list.ToArray();
	}

	public static void CreateRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties, string[] propsToListInLobby)
	{
		if (!connectedFlag || currentRoom != null)
		{
			PhotonHandler.ReportError("CreateRoom() failed: " + (connectedFlag ? "already in a room." : "not connected."));
			return;
		}
		if (string.IsNullOrEmpty(roomName)) roomName = System.Guid.NewGuid().ToString();
		Room existing = FindRoom(roomName);
		if (existing != null)
		{
			if (existing.playerCount > 0)
			{
				PhotonHandler.lastErrorMessage = "A game with the name " + roomName + " already exists.";
				Send("OnPhotonCreateRoomFailed");
				return;
			}
			rooms.Remove(existing);	// an empty room gives way to a new one of its name
		}
		Room r = new Room(roomName, isVisible, isOpen, maxPlayers, customRoomProperties, propsToListInLobby);
		rooms.Add(r);
		Enter(r);
		Send("OnCreatedRoom");
		Send("OnJoinedRoom");
	}

	public static void JoinRoom(string roomName)
	{
		if (!connectedFlag || currentRoom != null)
		{
			PhotonHandler.ReportError("JoinRoom() failed: " + (connectedFlag ? "already in a room." : "not connected."));
			return;
		}
		Room r = FindRoom(roomName);
		string error = r == null ? "Game " + roomName + " does not exist."
			: !r.open ? "Game " + roomName + " is closed."
			: r.IsFull ? "Game " + roomName + " is full."
			: null;
		if (error != null)
		{
			PhotonHandler.lastErrorMessage = error;
			Send("OnPhotonJoinRoomFailed");
			return;
		}
		Enter(r);
		Send("OnJoinedRoom");
	}

	public static void LeaveRoom()
	{
		if (currentRoom == null)
		{
			Debug.LogWarning("LeaveRoom() failed: not in a room.");
			return;
		}
		LeaveCurrentRoom();
		SendJoinedLobby();	// back in the lobby, as after connecting
	}

	static Room FindRoom(string roomName)
	{
		foreach (Room r in rooms)
			if (r.name == roomName) return r;
		return null;
	}

	static void Enter(Room r)
	{
		r.AddPlayer(player);
		currentRoom = r;
	}

	static void LeaveCurrentRoom()
	{
		currentRoom.RemovePlayer(player);
		currentRoom = null;
		Send("OnLeftRoom");
	}

	static void Send(string callback)
	{
		PhotonHandler.Enqueue(() => PhotonHandler.SendMonoMessage(callback));
	}

	static void SendJoinedLobby()
	{
		// Sent only if the local player is still in the lobby by then.
		PhotonHandler.Enqueue(() =>
		{
			if (connectedFlag && currentRoom == null) PhotonHandler.SendMonoMessage("OnJoinedLobby");
		});
	}

	// ------------------------------------------------------------------ view IDs and objects

	/// <summary>A free view ID in the local player's range.</summary>
	public static int AllocateViewID()
	{
		return Allocate(player.ID);
	}

	/// <summary>Free view IDs for scene objects (owner 0). Only the master client may allocate them in a room.</summary>
	public static int[] AllocateSceneViewIDs(int countOfNewViews)
	{
		if (currentRoom != null && !isMasterClient)
		{
			Debug.LogError("Only the master client can AllocateSceneViewIDs().");
			return null;
		}
		int[] ids = new int[countOfNewViews];
		for (int i = 0; i < countOfNewViews; i++) ids[i] = Allocate(0);
		return ids;
	}

	public static void UnAllocateViewID(int viewID)
	{
		allocatedIds.Remove(viewID);
	}

	static int Allocate(int ownerId)
	{
		int last;
		lastAllocated.TryGetValue(ownerId, out last);
		for (int step = 1; step < MAX_VIEW_IDS; step++)
		{
			int n = (last + step) % MAX_VIEW_IDS;
			if (n == 0) continue;
			int id = ownerId * MAX_VIEW_IDS + n;
			if (allocatedIds.Contains(id) || PhotonView.InUse(id)) continue;
			allocatedIds.Add(id);
			lastAllocated[ownerId] = n;
			return id;
		}
		throw new System.Exception("AllocateViewID() failed: all " + (MAX_VIEW_IDS - 1) + " view IDs of owner " + ownerId + " are in use.");
	}

	/// <summary>Destroys a GameObject with PhotonViews, freeing their IDs.</summary>
	public static void Destroy(GameObject targetGo)
	{
		if (!targetGo) return;
		foreach (PhotonView v in targetGo.GetComponentsInChildren<PhotonView>(true))
			UnAllocateViewID(v.viewID);
		Object.Destroy(targetGo);
	}

	/// <summary>Destroys the GameObjects of every view the player owns.</summary>
	public static void DestroyPlayerObjects(PhotonPlayer targetPlayer)
	{
		if (targetPlayer == null) return;
		foreach (PhotonView v in PhotonView.All())
			if (v.ownerId == targetPlayer.ID) Destroy(v.gameObject);
	}

	// Buffered RPCs would be replayed to players who join later; no one else ever joins here, so nothing is kept.
	public static void RemoveRPCs(PhotonView targetPhotonView)
	{
	}

	public static void RemoveRPCs(PhotonPlayer targetPlayer)
	{
	}

	public static void RemoveRPCsInGroup(int targetGroup)
	{
	}
}
