// Stand-in for ManagedSteam.SteamTypes: the ids, handles, enums and result structs SteamManager uses. Plain
// values; the handles name what the client a test started keeps (SteamClient).
namespace ManagedSteam.SteamTypes
{
	public struct SteamID : System.IEquatable<SteamID>
	{
		public static readonly SteamID Invalid = new SteamID(0);

		private readonly ulong id;

		public SteamID(ulong id) {
			this.id = id;
		}

		public ulong AsUInt64 { get { return id; } }

		public bool Equals(SteamID other) { return id == other.id; }
		public override bool Equals(object obj) { return obj is SteamID && Equals((SteamID)obj); }
		public override int GetHashCode() { return id.GetHashCode(); }
		public override string ToString() { return id.ToString(); }

		public static bool operator ==(SteamID a, SteamID b) { return a.id == b.id; }
		public static bool operator !=(SteamID a, SteamID b) { return a.id != b.id; }
	}

	public struct AppID
	{
		internal readonly uint id;

		public AppID(uint id) {
			this.id = id;
		}
	}

	public struct ImageHandle
	{
		internal readonly int handle;

		internal ImageHandle(int handle) {
			this.handle = handle;
		}

		// Steam hands out 0 for "no image".
		public bool IsValid { get { return handle != 0; } }
	}

	public struct LeaderboardHandle
	{
		internal readonly ulong handle;

		internal LeaderboardHandle(ulong handle) {
			this.handle = handle;
		}
	}

	public struct LeaderboardEntriesHandle
	{
		internal readonly ulong handle;

		internal LeaderboardEntriesHandle(ulong handle) {
			this.handle = handle;
		}
	}

	public struct LeaderboardEntry
	{
		public SteamID User;
		public int Score;
	}

	public struct FriendGameInfo
	{
		public SteamID SteamIDLobby;
	}

	public struct FriendsGetFriendGamePlayedResult
	{
		public bool Result;
		public FriendGameInfo FriendGameInfo;
	}

	public struct UtilsGetImageSizeResult
	{
		public bool Result;
		public uint Width;
		public uint Height;
	}

	public struct StatsGetAchievementResult
	{
		public bool result;
	}

	// OK is not 0, so an unfilled result never reads as OK.
	public enum Result
	{
		OK = 1,
	}

	/// <summary>
	/// Each enum from here on holds one member, numbered 0, where Steamworks defines several, such
	/// as private and friends-only lobbies or global leaderboard requests.
	/// </summary>
	public enum LobbyType
	{
		k_ELobbyTypePublic,
	}

	public enum FriendFlags
	{
		k_EFriendFlagImmediate,
	}

	public enum LeaderboardDataRequest
	{
		Friends,
	}

	public enum LeaderboardSortMethod
	{
		Descending,
	}

	public enum LeaderboardDisplayType
	{
		Numeric,
	}

	public enum LeaderboardUploadScoreMethod
	{
		KeepBest,
	}
}
