// Stand-in for the Steamworks parts behind ManagedSteam's interfaces (apps, cloud, friends, matchmaking, stats, user,
// utils): the members SteamManager calls, working in memory on the client a test started. Calls that Steam answers by
// a callback leave it pending on the Steam object, and Steam.Update delivers it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ManagedSteam.SteamTypes;
using ManagedSteam.CallbackStructures;

namespace ManagedSteam
{
	class SteamApps : IApps
	{
		readonly SteamClient client;

		public SteamApps(SteamClient client) {
			this.client = client;
		}

		// Unpaid, the earliest purchase is now: before no release date.
		public uint GetEarliestPurchaseUnixTime(AppID appID) {
			DateTime when;
			if(!client.bought.TryGetValue(appID.id, out when)) when = DateTime.UtcNow;
			return (uint)(when - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		// Only a DLC that was bought installs.
		public void InstallDLC(AppID appID) {
			if(client.bought.ContainsKey(appID.id)) client.installed.Add(appID.id);
		}

		public bool IsDlcInstalled(AppID appID) {
			return client.installed.Contains(appID.id);
		}

		public bool IsSubscribedApp(AppID appID) {
			return client.bought.ContainsKey(appID.id);
		}
	}

	class SteamCloud : ICloud
	{
		readonly SteamClient client;

		public SteamCloud(SteamClient client) {
			this.client = client;
		}

		public bool Write(string fileName, IntPtr data, int length) {
			byte[] file = new byte[length];
			Marshal.Copy(data, file, 0, length);
			client.cloud[fileName] = file;
			return true;
		}

		public int GetSize(string fileName) {
			byte[] file;
			return client.cloud.TryGetValue(fileName, out file) ? file.Length : 0;
		}

		public int Read(string fileName, IntPtr data, int length) {
			byte[] file;
			if(!client.cloud.TryGetValue(fileName, out file)) return 0;
			int n = Math.Min(length, file.Length);
			Marshal.Copy(file, 0, data, n);
			return n;
		}

		public bool Delete(string fileName) {
			return client.cloud.Remove(fileName);
		}
	}

	class SteamFriends : IFriends
	{
		readonly Steam steam;

		public SteamFriends(Steam steam) {
			this.steam = steam;
		}

		public event Action<GameOverlayActivated> GameOverlayActivated;

		public string GetPersonaName() {
			return steam.client.name;
		}

		public string GetFriendPersonaName(SteamID friend) {
			if(friend == steam.client.user) return steam.client.name;
			SteamClient.Friend f = steam.client.FindFriend(friend);
			return f != null ? f.name : string.Empty;
		}

		public void ActivateGameOverlayInviteDialog(SteamID lobby) {
			steam.client.inviteOverlay = lobby;
			// Only the opening is reported. The overlay never closes here, so no callback with
			// Active false follows, while Steam sends one when the user closes it.
			steam.pending.Add(() => { if(GameOverlayActivated != null) GameOverlayActivated(new GameOverlayActivated { Active = true }); });
		}

		// The image handle of a friend's avatar is the friend's place in the list, from 1; 0 where there is none.
		public ImageHandle GetSmallFriendAvatar(SteamID friend) {
			SteamClient.Friend f = steam.client.FindFriend(friend);
			return new ImageHandle(f != null && f.avatar != null ? steam.client.friends.IndexOf(f) + 1 : 0);
		}

		/// <summary>
		/// The flags are ignored: every friend the test added is counted, and GetFriendByIndex
		/// indexes all of them. Steam counts only friends matching the flags.
		/// </summary>
		public int GetFriendCount(FriendFlags flags) {
			return steam.client.friends.Count;
		}

		public SteamID GetFriendByIndex(int index, FriendFlags flags) {
			return index >= 0 && index < steam.client.friends.Count ? steam.client.friends[index].id : SteamID.Invalid;
		}

		public FriendsGetFriendGamePlayedResult GetFriendGamePlayed(SteamID friend) {
			SteamClient.Friend f = steam.client.FindFriend(friend);
			FriendsGetFriendGamePlayedResult played = new FriendsGetFriendGamePlayedResult();
			played.Result = f != null && f.lobby != SteamID.Invalid;
			if(played.Result) played.FriendGameInfo.SteamIDLobby = f.lobby;
			return played;
		}
	}

	class SteamMatchmaking : IMatchmaking
	{
		readonly Steam steam;

		public SteamMatchmaking(Steam steam) {
			this.steam = steam;
		}

		public event Action<LobbyInvite> LobbyInvite;
		public event Action<LobbyCreated, bool> LobbyCreatedResult;
		public event Action<LobbyEnter, bool> LobbyEnterResult;
		public event Action<LobbyDataUpdate> LobbyDataUpdate;

		internal void Invited(SteamID from, SteamID lobby) {
			steam.pending.Add(() => { if(LobbyInvite != null) LobbyInvite(new LobbyInvite { SteamIDUser = from, SteamIDLobby = lobby }); });
		}

		/// <summary>
		/// Type and member limit are ignored, so any number can join. The lobby exists before its
		/// callback runs, and unlike Steam no LobbyEnter callback follows for the creator.
		/// </summary>
		public void CreateLobby(LobbyType type, int maxMembers) {
			SteamID lobby = steam.client.CreateLobby(steam.client.user).id;
			steam.pending.Add(() => { if(LobbyCreatedResult != null) LobbyCreatedResult(new LobbyCreated { Result = Result.OK, SteamIDLobby = lobby }, false); });
		}

		// Entering a lobby that is gone fails.
		public void JoinLobby(SteamID lobby) {
			SteamClient.Lobby l = steam.client.FindLobby(lobby);
			if(l != null && !l.members.Contains(steam.client.user)) l.members.Add(steam.client.user);
			steam.pending.Add(() => { if(LobbyEnterResult != null) LobbyEnterResult(new LobbyEnter { SteamIDLobby = lobby }, l == null); });
		}

		// The last member out closes the lobby.
		public void LeaveLobby(SteamID lobby) {
			SteamClient.Lobby l = steam.client.FindLobby(lobby);
			if(l == null) return;
			// Ownership is not handed over when the owner leaves, unlike Steam, which passes it to
			// a remaining member, so the members left can no longer set lobby data.
			l.members.Remove(steam.client.user);
			l.memberData.Remove(steam.client.user);
			if(l.members.Count == 0) steam.client.lobbies.Remove(lobby.AsUInt64);
		}

		// Only a member invites, and only a friend.
		public bool InviteUserToLobby(SteamID lobby, SteamID invitee) {
			SteamClient.Lobby l = steam.client.FindLobby(lobby);
			SteamClient.Friend f = steam.client.FindFriend(invitee);
			if(l == null || f == null || !l.members.Contains(steam.client.user)) return false;
			f.invites.Add(lobby);
			return true;
		}

		public bool RequestLobbyData(SteamID lobby) {
			if(steam.client.FindLobby(lobby) == null) return false;
			steam.pending.Add(() => { if(LobbyDataUpdate != null) LobbyDataUpdate(new LobbyDataUpdate { SteamIDLobby = lobby }); });
			return true;
		}

		public string GetLobbyData(SteamID lobby, string key) {
			SteamClient.Lobby l = steam.client.FindLobby(lobby);
			string value;
			return l != null && l.data.TryGetValue(key, out value) ? value : string.Empty;
		}

		// Only the owner sets the lobby's data.
		public bool SetLobbyData(SteamID lobby, string key, string value) {
			SteamClient.Lobby l = steam.client.FindLobby(lobby);
			if(l == null || l.owner != steam.client.user) return false;
			l.data[key] = value;
			return true;
		}

		public void SetLobbyMemberData(SteamID lobby, string key, string value) {
			SteamClient.Lobby l = steam.client.FindLobby(lobby);
			if(l == null || !l.members.Contains(steam.client.user)) return;
			if(!l.memberData.ContainsKey(steam.client.user)) l.memberData[steam.client.user] = new Dictionary<string, string>();
			l.memberData[steam.client.user][key] = value;
		}
	}

	class SteamStats : IStats
	{
		readonly Steam steam;

		// The user's achievements and stats as this game has them: read from the server by RequestCurrentStats,
		// changed by the Set calls, written back by StoreStats.
		HashSet<string> achievements;
		Dictionary<string, int> stats;

		// Entries downloaded, by their handle.
		readonly Dictionary<ulong, List<SteamClient.Entry>> downloads = new Dictionary<ulong, List<SteamClient.Entry>>();

		public SteamStats(Steam steam) {
			this.steam = steam;
		}

		public event Action<LeaderboardFindResult, bool> LeaderboardFindResult;
		public event Action<LeaderboardScoresDownloaded, bool> LeaderboardScoresDownloaded;
		public event Action<LeaderboardScoreUploaded, bool> LeaderboardScoreUploaded;

		/// <summary>
		/// Unlike Steam, which answers with a UserStatsReceived callback, the copy is made at once
		/// and no callback comes. StoreStats likewise sends no UserStatsStored.
		/// </summary>
		public bool RequestCurrentStats() {
			achievements = new HashSet<string>(steam.client.achievements);
			stats = new Dictionary<string, int>(steam.client.stats);
			return true;
		}

		// Nothing is stored before the current stats have come.
		public bool StoreStats() {
			if(achievements == null) return false;
			steam.client.achievements = new HashSet<string>(achievements);
			steam.client.stats = new Dictionary<string, int>(stats);
			return true;
		}

		public bool SetAchievement(string name) {
			if(achievements == null) return false;
			achievements.Add(name);
			return true;
		}

		public StatsGetAchievementResult GetAchievement(string name) {
			return new StatsGetAchievementResult { result = achievements != null && achievements.Contains(name) };
		}

		public bool SetStat(string name, int value) {
			if(stats == null) return false;
			stats[name] = value;
			return true;
		}

		public void FindLeaderboard(string name) {
			Found(steam.client.FindLeaderboard(name, false));
		}

		/// <summary>
		/// Sort method and display type are ignored: every board keeps the best score first, as
		/// SteamClient.Upload orders its entries.
		/// </summary>
		public void FindOrCreateLeaderboard(string name, LeaderboardSortMethod sortMethod, LeaderboardDisplayType displayType) {
			Found(steam.client.FindLeaderboard(name, true));
		}

		void Found(SteamClient.Leaderboard board) {
			LeaderboardFindResult found = new LeaderboardFindResult();
			if(board != null) {
				found.Leaderboard = new LeaderboardHandle(board.handle);
				found.LeaderboardFound = 1;
			}
			steam.pending.Add(() => { if(LeaderboardFindResult != null) LeaderboardFindResult(found, false); });
		}

		SteamClient.Leaderboard Board(LeaderboardHandle leaderboard) {
			return steam.client.leaderboards.Find(b => b.handle == leaderboard.handle);
		}

		public string GetLeaderboardName(LeaderboardHandle leaderboard) {
			SteamClient.Leaderboard board = Board(leaderboard);
			return board != null ? board.name : string.Empty;
		}

		/// <summary>
		/// The upload method is ignored: SteamClient.Upload always keeps the user's best score.
		/// </summary>
		public void UploadLeaderboardScore(LeaderboardHandle leaderboard, LeaderboardUploadScoreMethod method, int score, int[] details) {
			SteamClient.Leaderboard board = Board(leaderboard);
			if(board == null) return;
			LeaderboardScoreUploaded uploaded = new LeaderboardScoreUploaded();
			uploaded.Score = score;
			uploaded.RankNew = steam.client.Upload(board.name, steam.client.user, score, details);
			steam.pending.Add(() => { if(LeaderboardScoreUploaded != null) LeaderboardScoreUploaded(uploaded, false); });
		}

		// Friends: the user's and the friends' entries, in rank order; the range does not change them.
		public void DownloadLeaderboardEntries(LeaderboardHandle leaderboard, LeaderboardDataRequest request, int rangeStart, int rangeEnd) {
			SteamClient.Leaderboard board = Board(leaderboard);
			if(board == null) return;
			List<SteamClient.Entry> entries = board.entries.FindAll(e => e.user == steam.client.user || steam.client.FindFriend(e.user) != null);
			LeaderboardEntriesHandle handle = new LeaderboardEntriesHandle((ulong)downloads.Count + 1);
			downloads[handle.handle] = entries;
			LeaderboardScoresDownloaded downloaded = new LeaderboardScoresDownloaded();
			downloaded.Leaderboard = leaderboard;
			downloaded.Entries = handle;
			downloaded.EntryCount = entries.Count;
			steam.pending.Add(() => { if(LeaderboardScoresDownloaded != null) LeaderboardScoresDownloaded(downloaded, false); });
		}

		public bool GetDownloadedLeaderboardEntry(LeaderboardEntriesHandle entries, int index, out LeaderboardEntry entry, int[] details) {
			entry = new LeaderboardEntry();
			List<SteamClient.Entry> list;
			if(!downloads.TryGetValue(entries.handle, out list) || index < 0 || index >= list.Count) return false;
			entry.User = list[index].user;
			entry.Score = list[index].score;
			if(details != null && list[index].details != null) Array.Copy(list[index].details, details, Math.Min(details.Length, list[index].details.Length));
			return true;
		}
	}

	class SteamUser : IUser
	{
		readonly SteamClient client;

		public SteamUser(SteamClient client) {
			this.client = client;
		}

		public SteamID GetSteamID() {
			return client.user;
		}
	}

	class SteamUtils : IUtils
	{
		readonly SteamClient client;

		public SteamUtils(SteamClient client) {
			this.client = client;
		}

		SteamClient.Friend Image(ImageHandle image) {
			int i = image.handle - 1;
			return i >= 0 && i < client.friends.Count ? client.friends[i] : null;
		}

		public UtilsGetImageSizeResult GetImageSize(ImageHandle image) {
			SteamClient.Friend f = Image(image);
			UtilsGetImageSizeResult size = new UtilsGetImageSizeResult();
			if(f == null || f.avatar == null) return size;
			size.Result = true;
			size.Width = (uint)f.avatarWidth;
			size.Height = (uint)f.avatarHeight;
			return size;
		}

		// The buffer takes the image's RGBA bytes, four a pixel; a buffer too small for them is refused.
		public bool GetImageRGBA(ImageHandle image, IntPtr buffer, int bufferSize) {
			SteamClient.Friend f = Image(image);
			if(f == null || f.avatar == null || bufferSize < f.avatar.Length) return false;
			Marshal.Copy(f.avatar, 0, buffer, f.avatar.Length);
			return true;
		}
	}
}
