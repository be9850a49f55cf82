// Stand-in for ManagedSteam.CallbackStructures: the data the Steam callbacks SteamManager listens to carry.
// Steam.Update delivers them where a test started a client.
using ManagedSteam.SteamTypes;

namespace ManagedSteam.CallbackStructures
{
	public struct GameOverlayActivated
	{
		public bool Active;
	}

	public struct LobbyCreated
	{
		public Result Result;
		public SteamID SteamIDLobby;
	}

	public struct LobbyEnter
	{
		public SteamID SteamIDLobby;
	}

	public struct LobbyDataUpdate
	{
		public SteamID SteamIDLobby;
	}

	public struct LobbyInvite
	{
		public SteamID SteamIDUser;
		public SteamID SteamIDLobby;
	}

	public struct LeaderboardFindResult
	{
		public LeaderboardHandle Leaderboard;
		public byte LeaderboardFound;
	}

	public struct LeaderboardScoresDownloaded
	{
		public LeaderboardHandle Leaderboard;
		public LeaderboardEntriesHandle Entries;
		public int EntryCount;
	}

	public struct LeaderboardScoreUploaded
	{
		public int Score;
		public int RankNew;
	}
}
