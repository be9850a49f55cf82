/*
 * Keeps one persistent Unity object that starts the Steamworks API through ManagedSteam, drives it
 * each frame and shuts it down when the application quits. It links Steam lobbies to Photon rooms
 * in both directions. The room creator makes a public lobby, then stores the lobby ID in the
 * room's "steam" property and the room name in the lobby's "photonRoomName" data, so a player
 * entering either one can find and join the other. Invites from friends are held until the lobby's
 * data has arrived, and only then shown. Static helpers cover DLC and purchase-date checks, cloud
 * files and stats. Leaderboard saves and loads each go through a queue that keeps one lookup in
 * flight, with board handles cached by name.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using ManagedSteam.Exceptions;
using ManagedSteam.CallbackStructures;

public class SteamManager : MonoBehaviour {
	private const uint BETA_BACKER_ID = 318010;

	private const uint appID = 480;

	/// <summary>
	/// Singleton set by the first Awake and cleared in OnDestroy only by that same instance.
	/// </summary>
	public static SteamManager instance;

	/// <summary>
	/// Set by Initialise, and cleared when initialising fails and in Cleanup. DLC,
	/// IsPurchasedBefore and the stat methods use it without a null check.
	/// </summary>
	public static Steam SteamInterface { get; private set; }

	public static bool STEAM_ENABLED = true;
	
	private string status;
	private IMatchmaking matchmaking;
	/// <summary>
	/// Static, so the current lobby survives a scene change. SteamID.Invalid marks "no lobby", and
	/// every lobby handler compares against it.
	/// </summary>
	private static SteamID lobbyID;

	public enum DLCid : int {
		NONE 		= 0,
		BetaBacker 	= (int)BETA_BACKER_ID,
		WGN			= 335540,
	}

	/// <summary>
	/// IsPurchasedBefore reads each value's decimal digits as yyyymmdd.
	/// </summary>
	public enum ReleaseDate : int {
		NONE = 0,
		Launch2014			= 20140913,
		ThanksGiving2014 	= 20141203,
		XMAS2014 			= 20150102,
	}

	/// <summary>
	/// Static guard that lets Cleanup do its work once, even though both OnDestroy and
	/// OnApplicationQuit call it.
	/// </summary>
	private static bool quitting = false;

	void Awake() {
		// A copy of this object, for example from reloading the scene that holds it, is removed at
		// once so that only one manager exists.
		if(instance) {
			DestroyImmediate(this.gameObject);
			return;
		}

		instance = this;

		DontDestroyOnLoad(this.gameObject);
		
		transform.parent = null;
		
		Initialise();
	}

	public static bool IsPurchasedBefore(ReleaseDate releaseDate) {
		if(releaseDate == ReleaseDate.NONE) return false;

		// The first four digits give the year, the next two the month and the last two the day.
		int year = int.Parse(((int)releaseDate).ToString().Substring(0,4)); 
		int month = int.Parse(((int)releaseDate).ToString().Substring(4,2)); 
		int day = int.Parse(((int)releaseDate).ToString().Substring(6,2)); 

		// Unix seconds of the earliest purchase of appID, which is turned into a DateTime from the
		// 1970 epoch below.
		uint earliestPurchaseDate = SteamInterface.Apps.GetEarliestPurchaseUnixTime(new AppID(appID));
		
		DateTime dt = new DateTime(1970, 1, 1); 
		dt = dt.AddSeconds(earliestPurchaseDate);

		DateTime gamelaunch = new DateTime(year, month, day);

		// Only a purchase strictly earlier than midnight at the start of the release day counts. A
		// purchase on the release day itself returns false.
		if(dt.Ticks < gamelaunch.Ticks) return true;

		return false;
	}

	public static bool DLC(DLCid dlcID) {
		if(dlcID == DLCid.NONE) return false;
		Debug.Log("STEAM part of DLC : " + dlcID.ToString());			

		// Asks Steam to install the DLC, then returns whether it is installed. NONE returns false
		// before any Steam call.
		SteamInterface.Apps.InstallDLC(new AppID((uint)dlcID));

		return SteamInterface.Apps.IsDlcInstalled(new AppID((uint)dlcID));
	}
	
	void Initialise() {
		// SteamInterface is static, so once Steam is running a later call returns here without
		// registering any handlers again.
		if(SteamInterface != null) return;

		bool errorInitialising = false;

		try {
			SteamInterface = Steam.Initialize();
		}

		catch(AlreadyLoadedException e) {
			status = "The native dll is already loaded, this should not happen if ReleaseManagedResources is used and Steam.Initialize() is only called once.";
			Debug.LogError(status, this);
			Debug.LogError(e.Message, this);
			errorInitialising = true;
		}
		
		catch(SteamInitializeFailedException e) {
			status = "Could not initialize the native Steamworks API. This is usually caused by a missing steam_appid.txt file or if the Steam client is not running.";
			Debug.LogError(status, this);
			Debug.LogError(e.Message, this);
			errorInitialising = true;
		}

		catch(SteamInterfaceInitializeFailedException e) {
			status = "Could not initialize the wanted versions of the Steamworks API. Make sure that you have the correct Steamworks SDK version. See the documentation for more info.";
			Debug.LogError(status, this);
			Debug.LogError(e.Message, this);
			errorInitialising = true;
		}
		
		catch(DllNotFoundException e) {
			status = "Could not load a dll file. Make sure that the steam_api.dll/libsteam_api.dylib file is placed at the correct location. See the documentation for more info.";
			Debug.LogError(status, this);
			Debug.LogError(e.Message, this);
			errorInitialising = true;
		}

		// Any of the four caught failures clears the interface and destroys this object. OnDestroy
		// then runs Cleanup, which finds no interface and does nothing. Exception types not caught
		// here propagate out of Awake.
		if(errorInitialising) {
			SteamInterface = null;
			Destroy(this.gameObject);
			
			return;
		}
		status = "Steamworks initialized and ready to use.";

		// Handlers are registered only after a successful start, so none of them run when Steam is
		// unavailable.
		SteamInterface.ExceptionThrown += ExceptionThrown;
		SteamInterface.Friends.GameOverlayActivated += OverlayToggle;

		SteamInterface.Stats.RequestCurrentStats();
		
		matchmaking = SteamInterface.Matchmaking;
		matchmaking.LobbyInvite += LobbyInviteReceivedCallback;
		matchmaking.LobbyCreatedResult += LobbyCreatedResult;
		matchmaking.LobbyEnterResult += LobbyEnterResult;

		// Photon room events drive the lobby side: creating a room makes a lobby, entering a room
		// joins its lobby, and leaving or disconnecting leaves the lobby.
		NetworkManager.createRoomEvent 			+= CreatedPhotonRoom;
		NetworkManager.disconnectEvent			+= DisconnectedFromPhoton;
		NetworkManager.leaveRoomEvent			+= LeftPhotonRoom;
		NetworkManager.joinRoomEvent			+= EnterPhotonRoom;


		matchmaking.LobbyDataUpdate += LobbyDataUpdateCallback;

		// Results of the leaderboard lookup, download and upload requests arrive here and advance
		// the save and load queues.
		SteamInterface.Stats.LeaderboardFindResult				+= HandleLeaderboardFindResult;
		SteamInterface.Stats.LeaderboardScoresDownloaded		+= HandleLeaderboardScoresDownloaded;
		SteamInterface.Stats.LeaderboardScoreUploaded			+= HandleLeaderboardScoreUploaded;
	}

	void HandleLeaderboardScoreUploaded (LeaderboardScoreUploaded value, bool ioFailure) {
		if(!ioFailure) {
			Debug.Log("SCORE UPLOADED: "+value.Score+" rank: "+value.RankNew);
		} else {
			Debug.LogError("SCORE FAILED TO UPLOAD - ioFailure");
		}
	}

	void LobbyEnterResult(LobbyEnter entered, bool ioFailure) {
		if(ioFailure) {
			Debug.LogError("IO Failure on LobbyEnter");
			return;
		}

		// Entering a lobby by any route publishes the local persona name as this member's "name"
		// data.
		lobbyID = entered.SteamIDLobby;
		matchmaking.SetLobbyMemberData(lobbyID, "name", SteamInterface.Friends.GetPersonaName());

		// Someone who is not yet in a Photon room follows the lobby to its room. Someone already
		// in a room stays there.
		if(PhotonNetwork.room == null) {
			string roomname = matchmaking.GetLobbyData(lobbyID, "photonRoomName");

			if(!String.IsNullOrEmpty(roomname)) {
				StartCoroutine(WaitAndJoinRoom(roomname));
			}
		}

		autoInvite = false;
	}

	// we need moar private events and other event management in PUN
	IEnumerator WaitAndJoinRoom(string name) {
		// Waits one frame, leaves any current room, then polls each frame until Photon is no
		// longer connecting and no room is left before joining the new one.
		yield return null;

		if(PhotonNetwork.room != null) PhotonNetwork.LeaveRoom();

		while(NetworkManager.connecting) yield return null;

		while(PhotonNetwork.room != null) yield return null;

		Debug.Log(Time.frameCount + " JOINING ROOM");
		CampaignMap.instance.JoinMultiplayerGame(name);
	}

	public void InviteFriend(SteamID friendID) {
		// Only the master of a connected Photon session that has a lobby can invite. In any other
		// state the call does nothing.
		if(NetworkManager.isMaster && NetworkManager.connected && lobbyID != SteamID.Invalid) {
			try {
				matchmaking.InviteUserToLobby(lobbyID, friendID);
				Debug.Log("INVITING USER TO: "+lobbyID);
			}
			catch (Exception lie) {
				Debug.LogError("Error inviting user '" + friendID + "'\n" + lie);
			}
		}
	}

	void CreatedPhotonRoom(Room r) {
		Debug.Log("CREATED PHOTON ROOM!");
		// The result arrives later in LobbyCreatedResult and is not available here.
		matchmaking.CreateLobby(LobbyType.k_ELobbyTypePublic, 8);
	}

	void LobbyCreatedResult(LobbyCreated created, bool ioFailure) {
		if(ioFailure) {
			Debug.LogError("IO Failure on CreateLobby");
			lobbyID = SteamID.Invalid;
		}

		// On success the lobby and the room are linked in both directions. If the room has been
		// left by the time the result arrives, the new lobby is left again and forgotten.
		if(created.Result == ManagedSteam.SteamTypes.Result.OK) {
			lobbyID = created.SteamIDLobby;

			matchmaking.SetLobbyMemberData(lobbyID, "name", SteamInterface.Friends.GetPersonaName());

			Debug.Log("CREATED LOBBY: "+lobbyID);
			if(PhotonNetwork.room != null) {
				var hash = new ExitGames.Client.Photon.Hashtable();
				// Stored as the decimal text of the 64-bit ID. EnterPhotonRoom parses it back with
				// UInt64.Parse.
				hash["steam"] = lobbyID.AsUInt64.ToString();
				PhotonNetwork.room.SetCustomProperties(hash);

				matchmaking.SetLobbyData(lobbyID, "photonRoomName", PhotonNetwork.room.name);

				// Set by CreateInviteDialogue when the invite was asked for before any lobby
				// existed. Here it opens co-op chat and the Steam invite overlay for the new
				// lobby.
				if(autoInvite) {
					NNChat.instance.chatOnly = false;
					NNChat.instance.SetCoop(true);
					NNChat.instance.SetAutoOpen(true);
					NNChat.instance.Show();

					SteamInterface.Friends.ActivateGameOverlayInviteDialog(lobbyID);
				}
			} else {
				matchmaking.LeaveLobby(lobbyID);
				lobbyID = SteamID.Invalid;
			}
		} else {
			Debug.LogError("Error creating lobby: " + created.Result);
			lobbyID = SteamID.Invalid;
        }
		// The flag is used once, whatever the result.
		autoInvite = false;
	}
	
	void EnterPhotonRoom(Room r) {
		if(r.customProperties.ContainsKey("steam")) {
			// A value that is not a string becomes null and is skipped. Text that is not a number
			// makes UInt64.Parse throw.
			string roomLobbyID = r.customProperties["steam"] as string;

			if(!String.IsNullOrEmpty(roomLobbyID)) {
				lobbyID = new SteamID(UInt64.Parse(roomLobbyID));
				if(lobbyID != SteamID.Invalid) matchmaking.JoinLobby(lobbyID);
			}
		}
	}

	void DisconnectedFromPhoton(bool manual) {
		// Disconnecting and leaving the room both end lobby membership the same way.
		if(lobbyID != SteamID.Invalid) matchmaking.LeaveLobby(lobbyID);
		lobbyID = SteamID.Invalid;
	}

	void LeftPhotonRoom(Room r) {
		if(lobbyID != SteamID.Invalid) matchmaking.LeaveLobby(lobbyID);
		lobbyID = SteamID.Invalid;
	}
	
	void OverlayToggle(GameOverlayActivated value) {
		if(value.Active) {
			Debug.Log("Overlay shown");
		} else {
			Debug.Log("Overlay closed");
		}
	}

	void ExceptionThrown(Exception e) {
		Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
	}


	void Update() {
		// Every callback handler registered in Initialise depends on this per-frame call.
		if( SteamInterface != null) SteamInterface.Update();
	}
	

	void OnDestroy() {
		// Destroyed duplicates skip this, so they neither clear the singleton nor shut Steam down.
		if( instance == this ) {
			instance = null;
			Cleanup();
		}
	}

	void OnApplicationQuit() {
		Cleanup();
	}
	
	/// <summary>
	/// First quit request: prefs are saved, the quit is cancelled, and PostCleanupQuit shuts Steam
	/// down and quits again. That second quit reaches OnApplicationQuit, finds quitting set and
	/// lets the application exit.
	/// </summary>
	void Cleanup() {
		if(quitting) return;
		quitting = true;

		if(SteamInterface != null) {
			XPlayerPrefs.Save();
			quitting = true;
			Application.CancelQuit();
			StartCoroutine(PostCleanupQuit());
			SteamInterface = null;
		}
	}

	IEnumerator PostCleanupQuit() {
		// Cleanup clears SteamInterface once this has started, so the interface is kept here.
		Steam steam = SteamInterface;
		while(SteamPlayerPrefs.locked) yield return null;

		// In the editor only the managed resources are released, which leaves the native library
		// loaded for the editor process.
		if( Application.isEditor ) {
			steam.ReleaseManagedResources();
		} else {
			steam.Shutdown();
		}
		Application.Quit();
	}

	public void AwardAchievement(string str) {
		// Achievements are stored at once, whereas SetStat changes only the local value until
		// SaveStats is called.
		SteamInterface.Stats.SetAchievement(str);
		SteamInterface.Stats.StoreStats();
	}

	public void SetStat(string stat, int value) {
		SteamInterface.Stats.SetStat(stat, value);
	}

	public void SaveStats() {
		SteamInterface.Stats.StoreStats();
	}

	public bool IsAchievementComplete(string str) {
		return SteamInterface.Stats.GetAchievement(str).result;
	}

	/// <summary>
	/// With a valid Steam session, the web-social local user gets the persona name and is marked
	/// authenticated in offline mode.
	/// </summary>
	public void AuthenticateSteam(Action<bool,string> callback) {
		if(!CheckForValidSteam()) {
			callback(false, "No steam connection found");
			return;
		}
		
		if(SteamInterface.User.GetSteamID() == SteamID.Invalid) {
			Debug.Log("Invalid steam ID");
			callback(false, "Steam Error");
		}
		
		var user = (WebSocialLocalUser)Social.localUser;
		user.userName = SteamInterface.Friends.GetPersonaName();
		user.offlineMode = true;
		user.authenticated = true;
		
		callback(true, "Offline mode");
	}

	public void CheckAutoJoin() {
		// autoJoinLobby is set by InGameJoin before a level load. This starts the join one frame
		// later and then clears the value, so it is used once.
		if(!String.IsNullOrEmpty(autoJoinLobby)) {
			StartCoroutine(AutoJoinLobby());
		}
	}

	IEnumerator AutoJoinLobby() {
		yield return null;

		SteamManager.instance.MenuJoin(autoJoinLobby);
		autoJoinLobby = null;
	}

	/// <summary>
	/// Returns true only when the interface exists, the user is subscribed to appID and the user's
	/// Steam ID is valid. RestartAppIfNecessary is called before those checks.
	/// </summary>
	public static bool CheckForValidSteam() {
		// check to make sure steam is logged on and the game is being run from steam correctly and you are connected to the server etc
		if( SteamInterface != null) {
			Steam.RestartAppIfNecessary(appID);

			if(SteamInterface.Apps.IsSubscribedApp(new AppID(appID)) == false) {
				return false;
			}
			
			if(SteamInterface.User.GetSteamID() == SteamID.Invalid) {
				return false;
			}

			return true;
		} else {
			return false;
		}
	}

	public static bool CheckOffline() {
		if( SteamInterface != null) {
			string lastSteamID = XPlayerPrefs.GetString("lastSteamID",string.Empty);
			// Compares the stored "lastSteamID" pref with the current user's 64-bit ID written as
			// decimal text.
			if(lastSteamID == SteamInterface.User.GetSteamID().AsUInt64.ToString()) {
				return true;
			}
		}
		
		return false;
	}

	public static void SaveCloudData(string filename, string data) {
		// The string is encoded as UTF-8, and LoadCloudData decodes it the same way.
		SaveCloudData(filename,System.Text.Encoding.UTF8.GetBytes(data));
	}
	
	public static string LoadCloudData(string filename) {
		byte[] data = LoadCloudBinaryData(filename);
		if(data!=null) return System.Text.Encoding.UTF8.GetString(data);
		return null;
	}
	
	/// <summary>
	/// Failures are logged and never thrown. With no interface, the resulting exception is caught
	/// and logged as well.
	/// </summary>
	public static void SaveCloudData(string filename, byte[] data) {
		try {
			var dataptr = Utils.GetDataPointer(data);
			if(!SteamInterface.Cloud.Write(filename, dataptr.pointer, (int)dataptr.length)) {
				Debug.LogError("Unable to write cloud file '" + filename + "'");
			}
		} catch (Exception e) {
			Debug.LogError("Error writing cloud file '" + filename + "'\n" + e);
		}
	}
	
	/// <summary>
	/// Returns null when there is no interface, the file is missing or empty, the read returns zero
	/// bytes, or an exception occurs. quiet hides only the "does not exist" log.
	/// </summary>
	public static byte[] LoadCloudBinaryData(string filename, bool quiet = false) {
		if(SteamInterface == null) return null;

		int size = SteamInterface.Cloud.GetSize(filename);
		if(size > 0) {
			byte[] data = new byte[size];
			try {
				var dataptr = Utils.GetDataPointer(data);
				if(SteamInterface.Cloud.Read(filename, dataptr.pointer, size) > 0) {
					return data;
				}
			} catch(Exception e) {
				Debug.LogError("Error reading cloud file: '" + filename + "'\n" + e);
			}
		} else if(!quiet) {
			Debug.LogError("Unable to read cloud file: '" + filename + "' does not exist");
		}
		
		return null;
		
	}
	
	public static void DeleteCloudData(string filename, bool quiet = false) {
		if(SteamInterface == null) return;

		if(!SteamInterface.Cloud.Delete(filename) && !quiet) {
			Debug.LogError("Error deleting: '" + filename + "'");
		}
	}


	/// <summary>
	/// Board name to Steam handle, filled by HandleLeaderboardFindResult so that each board is
	/// looked up once.
	/// </summary>
	Dictionary<string,LeaderboardHandle> handleLookup = new Dictionary<string, LeaderboardHandle>();
	/// <summary>
	/// First-in first-out saves. currentSaveScore is the one waiting on a lookup, and null means
	/// the slot is free.
	/// </summary>
	List<SaveScoreAction> scoreQueue = new List<SaveScoreAction>();
	SaveScoreAction currentSaveScore = null;

	/// <summary>
	/// The load queue waits for a handle lookup. The download queue waits for entries and is
	/// matched to results by board name.
	/// </summary>
	List<LoadScoreAction> scoreBoardLoadQueue = new List<LoadScoreAction>();
	List<LoadScoreAction> scoreBoardDownloadQueue = new List<LoadScoreAction>();
	
	LoadScoreAction currentLoadScore = null;

	class SaveScoreAction {
		public string board;
		public int score;
	}

	class LoadScoreAction {
		public string board;
		public Action<UnityEngine.SocialPlatforms.IScore[]> callback;
		public Action<bool> callback2;
		public UnityEngine.SocialPlatforms.ILeaderboard leaderBoard;
	}

	public void SaveLeaderboardScore(string board, int score) {
		SaveScoreAction act = new SaveScoreAction();
		act.board = board;
		act.score = score;


		scoreQueue.Add(act);
		QueueNextScore();
	}

	void QueueNextScore() {
		// One save at a time. An unknown board is found or created first, and
		// HandleLeaderboardFindResult then uploads. A known board uploads directly.
		if(currentSaveScore == null && scoreQueue.Count>0) {
			currentSaveScore = scoreQueue[0];
			scoreQueue.RemoveAt(0);

			// get handle from name
			if(handleLookup.ContainsKey(currentSaveScore.board) == false) {
				SteamInterface.Stats.FindOrCreateLeaderboard(currentSaveScore.board, LeaderboardSortMethod.Descending, LeaderboardDisplayType.Numeric);
			} else {
				UploadCurrentScore();
			}
		}
	}

	void UploadCurrentScore() {
		DateTime now = DateTime.Now;
		// The entry details hold the local day, month and year, in that order.
		int[] details = new int[3];
		details[0] = now.Day;
		details[1] = now.Month;
		details[2] = now.Year;

		// KeepBest leaves Steam's stored score in place when the new one is not better.
		SteamInterface.Stats.UploadLeaderboardScore(handleLookup[currentSaveScore.board], LeaderboardUploadScoreMethod.KeepBest, (int)currentSaveScore.score, details);
		
		// The slot is freed without waiting for the upload result, which
		// HandleLeaderboardScoreUploaded only logs.
		currentSaveScore = null;
		QueueNextScore();
	}
	
	void HandleLeaderboardFindResult(LeaderboardFindResult value, bool ioFailure) {

		// A lookup that fails or finds no board fails the pending load with a null score list and
		// false, or, with no load pending, drops the pending save. The next one in that queue then
		// starts.
		if(ioFailure || value.LeaderboardFound == 0) {
			if(currentLoadScore!=null) {
				if(currentLoadScore.callback!=null) currentLoadScore.callback(null);
				if(currentLoadScore.callback2!=null) currentLoadScore.callback2(false);
				currentLoadScore = null;
				QueueLoadScores();
			} else {
				currentSaveScore = null;
				QueueNextScore();
			}
		} else {
			string board = SteamInterface.Stats.GetLeaderboardName(value.Leaderboard);

			// Cached under the name Steam reports, so any later save or load for that board skips
			// the lookup.
			handleLookup[board] = value.Leaderboard;

			// A single handle can release both a pending save and a pending load for the same
			// board.
			if(currentSaveScore != null && board == currentSaveScore.board) {
				UploadCurrentScore();
			}

			if(currentLoadScore != null && board == currentLoadScore.board) {
				DownloadCurrentScoreboard();
			}
		}
	}

	public void LoadScores(UnityEngine.SocialPlatforms.ILeaderboard leaderBoard, string board, Action<UnityEngine.SocialPlatforms.IScore[]> callback, Action<bool> callback2) {
		LoadScoreAction act = new LoadScoreAction();
		act.board = board;
		act.callback = callback;
		act.callback2 = callback2;
		act.leaderBoard = leaderBoard;
		
		
		scoreBoardLoadQueue.Add(act);
		QueueLoadScores();
	}

	void QueueLoadScores() {
		// One lookup at a time. Downloads from earlier lookups may still be outstanding in
		// scoreBoardDownloadQueue.
		if(currentLoadScore == null && scoreBoardLoadQueue.Count>0) {
			currentLoadScore = scoreBoardLoadQueue[0];
			scoreBoardLoadQueue.RemoveAt(0);
			
			// get handle from name
			if(handleLookup.ContainsKey(currentLoadScore.board) == false) {
				SteamInterface.Stats.FindLeaderboard(currentLoadScore.board);
			} else {
				DownloadCurrentScoreboard();
			}
		}
	}
	
	void DownloadCurrentScoreboard() {
		// The request moves to the download queue and is matched by board name when the entries
		// arrive. This frees the slot, and the next lookup starts.
		scoreBoardDownloadQueue.Add(currentLoadScore);
		LeaderboardHandle handle = handleLookup [currentLoadScore.board];

		currentLoadScore = null;
		
		// Asks for friends' entries and passes -10 and 10 as the range arguments.
		SteamInterface.Stats.DownloadLeaderboardEntries(handle, LeaderboardDataRequest.Friends, -10, 10);
		QueueLoadScores();
	}

	void HandleLeaderboardScoresDownloaded (LeaderboardScoresDownloaded value, bool ioFailure) {
		if(!ioFailure) {

			LoadScoreAction load = null;
			// Takes the first queued load with the same board name. A result that matches none is
			// ignored.
			for(int i=0;i<scoreBoardDownloadQueue.Count;i++) {
				string board = SteamInterface.Stats.GetLeaderboardName(value.Leaderboard);

				if(scoreBoardDownloadQueue[i].board == board) {
					load = scoreBoardDownloadQueue[i];
					scoreBoardDownloadQueue.RemoveAt(i);
					break;
				}
			}

			if(load==null) {
				return;
			}

			List<UnityEngine.SocialPlatforms.IScore> scores = new List<UnityEngine.SocialPlatforms.IScore>();

			int start = 0;
			// By default the list shows the first ten entries, indices 0 to 9.
			int end = 10;

			// With more than 10 entries, the 10 shown are placed around the local user's rank. For
			// example, 30 entries with the user at rank 20 gives start 15 and end 25. If the user
			// is not found, the first 10 are shown.
			if(value.EntryCount > end) {
				int rank = 0;
				int count = 0;
				for(int i=0;i<value.EntryCount;i++) {
					count++;
					LeaderboardEntry entry;
					SteamInterface.Stats.GetDownloadedLeaderboardEntry(value.Entries, i, out entry, null);
					if(entry.User == SteamInterface.User.GetSteamID()) {
						rank = count;
						break;
					}
				}

				// rank is 1-based. A user at rank 3 gives Max(0, -2) = 0, so the window is indices
				// 0 to 9.
				if(rank>0) {
					start = Mathf.Max(0,rank - 5);
					end = start+10;
				}
			}

			// Clamped to the number of entries. With 4 entries end becomes 4, which shows indices
			// 0 to 3.
			if(end>value.EntryCount) end = value.EntryCount;
			
			// The leaderboard passed to LoadScores must be a WebSocialLeaderboard. Any other type
			// makes this cast throw.
			WebSocialLeaderboard leaderBoard = (WebSocialLeaderboard)load.leaderBoard;
			
			for(int i = start; i < end; i++) {
				LeaderboardEntry entry;
				SteamInterface.Stats.GetDownloadedLeaderboardEntry(value.Entries, i, out entry, null);
				
				WebSocialScore sc = new WebSocialScore();
				// The rank is the position in the downloaded friends list plus one, not a global
				// rank.
				sc.rank = i+1;
				string friendName = SteamInterface.Friends.GetFriendPersonaName(entry.User);
				// Names over eight characters keep six plus "...". A ten-character name becomes
				// nine characters.
				if(friendName.Length>8) friendName = friendName.Substring(0,6)+"...";

				// The local user's row is labelled YOU and also becomes the leaderboard's
				// localUserScore.
				if(entry.User == SteamInterface.User.GetSteamID()) {
					leaderBoard.localUserScore = sc;
					sc.formattedValue = (i+1)+"-YOU "+entry.Score.ToString();
				} else {
					sc.formattedValue = (i+1)+"-"+friendName+" "+entry.Score.ToString();
				}
				sc.leaderboardID = load.board;
				sc.value = entry.Score;
				sc.userID = entry.User.ToString();

				scores.Add(sc);
			}

			leaderBoard.scores = scores.ToArray();

			
			if(load.callback!=null) load.callback(leaderBoard.scores);
			if(load.callback2!=null) load.callback2(true);
		}
	}

	public void ResetUserProgress(Action<bool> callback) {
		// Reports success unconditionally once the web-social data has been cleared.
		WebSocial.instance.ClearUserData();
		callback(true);
	}

	/// <summary>
	/// Returns null for an invalid handle, an unknown size, a failed read or an exception.
	/// Otherwise it returns a texture of the avatar's size.
	/// </summary>
	private UnityEngine.Texture2D DownloadTexture(ImageHandle handle) {
		UnityEngine.Texture2D texture = null;

		if(handle.IsValid) {
			UtilsGetImageSizeResult size = SteamInterface.Utils.GetImageSize(handle);
			if(size.Result) {
				texture = new UnityEngine.Texture2D((int)size.Width, (int)size.Height, UnityEngine.TextureFormat.ARGB32, false);
				
				byte[] buffer = new byte[texture.width * texture.height * 4];
				// Pinned so that Steam can write straight into the array. The finally block
				// releases the pin on every path.
				var buffptr = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
				
				try {
					IntPtr ptr = buffptr.AddrOfPinnedObject();
					if(SteamInterface.Utils.GetImageRGBA(handle, ptr, texture.width* texture.height *4)) {
						UnityEngine.Color32[] pixels = new UnityEngine.Color32[texture.width * texture.height];
						for(int y = 0; y < texture.height; y++) {
							for(int x = 0; x < texture.width; x++) {
								// Rows are flipped because Steam gives the top row first and
								// SetPixels32 starts at the bottom. In a 32-pixel-high image,
								// source row 0 lands in texture row 31.
								pixels[((texture.height - y - 1) * texture.width) + x]
									= new UnityEngine.Color32(
											buffer[((y * texture.width) + x) * 4],
											buffer[((y * texture.width) + x) * 4 + 1],
											buffer[((y * texture.width) + x) * 4 + 2],
											buffer[((y * texture.width) + x) * 4 + 3]);
							}
						}
						texture.SetPixels32(pixels);
						texture.Apply();
					} else {
						texture = null;
					}
				} catch(Exception e) {
					Debug.LogError("Error parsing image: " + e);
					texture = null;
				} finally {
					if(buffptr.IsAllocated) buffptr.Free();
				}
			}			
		}

		return texture;
	}

	private void LobbyInviteReceivedCallback(LobbyInvite invite) {
		// The sender's name and avatar are read right away, but the invite waits until the lobby's
		// data has arrived.
		SteamPlayerInfo userInfo = new SteamPlayerInfo();
		userInfo.steamID = invite.SteamIDUser;
		userInfo.name = SteamInterface.Friends.GetFriendPersonaName(userInfo.steamID);
		userInfo.avatar = DownloadTexture(SteamInterface.Friends.GetSmallFriendAvatar(userInfo.steamID));
		if(matchmaking.RequestLobbyData(invite.SteamIDLobby)) {
			StartCoroutine(WaitForLobbyData(invite.SteamIDLobby, userInfo));
		}
	}

	private void LobbyDataUpdateCallback(LobbyDataUpdate response) {
		// Any lobby whose data arrives is recorded here, and WaitForLobbyData polls this set.
		lobbyDataReceived.Add(response.SteamIDLobby);
	}

	// data updates are not synced, so you need to wait for them when you first receive the lobby
	private HashSet<SteamID> lobbyDataReceived = new HashSet<SteamID>();

	private IEnumerator WaitForLobbyData(SteamID lobbyID, SteamPlayerInfo sender) {
		// Polls once a frame with no time limit until a data update for this lobby has been seen.
		while(lobbyDataReceived.Contains(lobbyID) == false) {
			yield return null;
		}

		// With no sender given, immediate friends are searched for one whose current game is in
		// this lobby. The first match becomes the sender.
		if(sender==null) {
			int count = SteamInterface.Friends.GetFriendCount(FriendFlags.k_EFriendFlagImmediate);
			for (int i = 0; i < count; i++) {
				SteamID friendID = SteamInterface.Friends.GetFriendByIndex(i, FriendFlags.k_EFriendFlagImmediate);
				FriendsGetFriendGamePlayedResult gameInfo = SteamInterface.Friends.GetFriendGamePlayed(friendID);
				if(gameInfo.Result && gameInfo.FriendGameInfo.SteamIDLobby == lobbyID) {
					sender = new SteamPlayerInfo();
					sender.steamID = friendID;
					sender.name = SteamInterface.Friends.GetFriendPersonaName(sender.steamID);
					sender.avatar = DownloadTexture(SteamInterface.Friends.GetSmallFriendAvatar(sender.steamID));
					break;
				}
			}
		}

		if(sender!=null) {
			NNSteamInvite.instance.ShowInvite(lobbyID.AsUInt64.ToString(), sender);
		} else {
			// this result occurs if the lobby is inactive
			Debug.Log("Invite: '" + lobbyID + "' was invalid - lobby expired?");
		}
	}

	public void InGameJoin(string lobbyIDstr) {
		Debug.Log("IN GAME JOIN: "+lobbyIDstr);

		// The room is left before level 1 loads. CheckAutoJoin then uses the stored lobby ID.
		if(NetworkManager.connected && PhotonNetwork.room != null) {
			NetworkManager.instance.LeaveRoom();
		}

		autoJoinLobby = lobbyIDstr;
		
		Application.LoadLevel(1);
	}

	public static string autoJoinLobby;

	public void MenuJoin(string lobbyIDstr) {
		Debug.Log("MENU JOIN: "+lobbyIDstr);

		IntroScene.instance.DoMultiplayer();
		NNListCreateCoop.instance.ShowConnecting();
		// Text that is not a number makes UInt64.Parse throw. On success, LobbyEnterResult follows
		// the lobby to its Photon room.
		SteamID inviteID = new SteamID(UInt64.Parse(lobbyIDstr));
		matchmaking.JoinLobby(inviteID);
	}

	/// <summary>
	/// Set when an invite is requested before a lobby exists. LobbyCreatedResult uses it and clears
	/// it, and LobbyEnterResult also clears it.
	/// </summary>
	bool autoInvite = false;

	public void CreateInviteDialogue() {
		// Three cases: with a lobby and a connection the overlay opens at once; with no connection
		// it connects first; while connected or connecting but without a lobby it creates a game,
		// whose room then makes the lobby.
		if(lobbyID != SteamID.Invalid && NetworkManager.connected) {
			Debug.Log("ACTIVATE OVERLAY");
			SteamInterface.Friends.ActivateGameOverlayInviteDialog(lobbyID);
		} else {
			if(!NetworkManager.connected && !NetworkManager.connecting) {
				NetworkManager.instance.Connect();
				NNManager.instance.SetMode(NNMODE.CREATE_COOP);

				StartCoroutine(CreateInviteDialogueOnceConnected());

				NNListCreateCoop.instance.Show();
				NNListCreateCoop.instance.ShowConnecting();
			} else {
				Debug.Log("CONNECT");
				NNListCreateCoop.instance.ShowConnecting();
				CampaignMap.instance.CreateMultiplayerGame();
			}

			// set invite flag; create steam lobby then show overlay
			autoInvite = true;
		}
	}

	IEnumerator CreateInviteDialogueOnceConnected() {
		while(!NetworkManager.connected || NetworkManager.connecting) yield return null;
		CreateInviteDialogue();
	}

	public static void BeginShutdown() {
		if(STEAM_ENABLED) SteamInterface = Steam.Initialize();
	}

	public static void Shutdown() {
		// Does nothing when STEAM_ENABLED is false. Otherwise it shuts Steam down and clears the
		// shared interface.
		if(STEAM_ENABLED) {
			SteamInterface.Shutdown();
			SteamInterface = null;
		}
	}}
