// Stand-in for ManagedSteam's interfaces to the Steamworks parts (apps, cloud, friends, matchmaking, stats, user,
// utils): only the members SteamManager calls. Parts.cs implements them on the client a test started.
using System;
using ManagedSteam.SteamTypes;
using ManagedSteam.CallbackStructures;

namespace ManagedSteam
{
	public interface IApps
	{
		uint GetEarliestPurchaseUnixTime(AppID appID);
		void InstallDLC(AppID appID);
		bool IsDlcInstalled(AppID appID);
		bool IsSubscribedApp(AppID appID);
	}

	public interface ICloud
	{
		bool Write(string fileName, IntPtr data, int length);
		int GetSize(string fileName);
		int Read(string fileName, IntPtr data, int length);
		bool Delete(string fileName);
	}

	public interface IFriends
	{
		event Action<GameOverlayActivated> GameOverlayActivated;
		string GetPersonaName();
		string GetFriendPersonaName(SteamID friend);
		void ActivateGameOverlayInviteDialog(SteamID lobby);
		ImageHandle GetSmallFriendAvatar(SteamID friend);
		int GetFriendCount(FriendFlags flags);
		SteamID GetFriendByIndex(int index, FriendFlags flags);
		FriendsGetFriendGamePlayedResult GetFriendGamePlayed(SteamID friend);
	}

	public interface IMatchmaking
	{
		event Action<LobbyInvite> LobbyInvite;
		event Action<LobbyCreated, bool> LobbyCreatedResult;
		event Action<LobbyEnter, bool> LobbyEnterResult;
		event Action<LobbyDataUpdate> LobbyDataUpdate;
		void CreateLobby(LobbyType type, int maxMembers);
		void JoinLobby(SteamID lobby);
		void LeaveLobby(SteamID lobby);
		bool InviteUserToLobby(SteamID lobby, SteamID invitee);
		bool RequestLobbyData(SteamID lobby);
		string GetLobbyData(SteamID lobby, string key);
		bool SetLobbyData(SteamID lobby, string key, string value);
		void SetLobbyMemberData(SteamID lobby, string key, string value);
	}

	/// <summary>
	/// Steam answers RequestCurrentStats and StoreStats with UserStatsReceived and UserStatsStored
	/// callbacks, but neither event is declared here.
	/// </summary>
	public interface IStats
	{
		event Action<LeaderboardFindResult, bool> LeaderboardFindResult;
		event Action<LeaderboardScoresDownloaded, bool> LeaderboardScoresDownloaded;
		event Action<LeaderboardScoreUploaded, bool> LeaderboardScoreUploaded;
		bool RequestCurrentStats();
		bool StoreStats();
		bool SetAchievement(string name);
		StatsGetAchievementResult GetAchievement(string name);
		bool SetStat(string name, int value);
		void FindLeaderboard(string name);
		void FindOrCreateLeaderboard(string name, LeaderboardSortMethod sortMethod, LeaderboardDisplayType displayType);
		string GetLeaderboardName(LeaderboardHandle leaderboard);
		void UploadLeaderboardScore(LeaderboardHandle leaderboard, LeaderboardUploadScoreMethod method, int score, int[] details);
		void DownloadLeaderboardEntries(LeaderboardHandle leaderboard, LeaderboardDataRequest request, int rangeStart, int rangeEnd);
		bool GetDownloadedLeaderboardEntry(LeaderboardEntriesHandle entries, int index, out LeaderboardEntry entry, int[] details);
	}

	public interface IUser
	{
		SteamID GetSteamID();
	}

	public interface IUtils
	{
		UtilsGetImageSizeResult GetImageSize(ImageHandle image);
		bool GetImageRGBA(ImageHandle image, IntPtr buffer, int bufferSize);
	}
}
