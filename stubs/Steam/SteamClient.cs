// Stand-in for the Steam client program and the Steam servers behind it, which ManagedSteam talks to (not a part of
// ManagedSteam's API). None runs unless a test's own call starts one: one signed-in user with a SteamID and a
// persona name. Its store answers unpaid: nothing is bought until the test itself marks the app, a DLC or an early
// purchase bought (bought). What the game sends is kept here in memory: achievements and stats as stored, the
// leaderboards, the user's cloud files, the lobbies, and the friends that the test gives the user.
using System;
using System.Collections.Generic;
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
	public class SteamClient
	{
		/// <summary>The client a test started; null where none runs, as in the start.</summary>
		public static SteamClient running;

		public static SteamClient Start(ulong steamID, string personaName) {
			running = new SteamClient();
			running.user = new SteamID(steamID);
			running.name = personaName;
			return running;
		}

		public SteamID user;
		public string name;

		/// <summary>The apps and DLCs bought (by app id) and when; nothing until a test marks one.</summary>
		public Dictionary<uint, DateTime> bought = new Dictionary<uint, DateTime>();
		public HashSet<uint> installed = new HashSet<uint>();

		/// <summary>The achievements and stats as stored on the server by StoreStats.</summary>
		public HashSet<string> achievements = new HashSet<string>();
		public Dictionary<string, int> stats = new Dictionary<string, int>();

		public Dictionary<string, byte[]> cloud = new Dictionary<string, byte[]>();

		public List<Friend> friends = new List<Friend>();

		/// <summary>The lobby whose invite dialog the overlay last opened on.</summary>
		public SteamID inviteOverlay = SteamID.Invalid;

		public class Friend
		{
			public SteamID id;
			public string name;
			/// <summary>The small avatar, RGBA rows from the top; none where null.</summary>
			public byte[] avatar;
			public int avatarWidth, avatarHeight;
			/// <summary>The lobby of the game the friend plays, when in one.</summary>
			public SteamID lobby = SteamID.Invalid;
			/// <summary>The lobbies the user invited this friend to.</summary>
			public List<SteamID> invites = new List<SteamID>();
		}

		public class Lobby
		{
			public SteamID id;
			public SteamID owner;
			public List<SteamID> members = new List<SteamID>();
			public Dictionary<string, string> data = new Dictionary<string, string>();
			public Dictionary<SteamID, Dictionary<string, string>> memberData = new Dictionary<SteamID, Dictionary<string, string>>();
		}

		public class Entry
		{
			public SteamID user;
			public int score;
			public int[] details;
		}

		public class Leaderboard
		{
			public string name;
			public ulong handle;
			/// <summary>Best first (the boards sort descending).</summary>
			public List<Entry> entries = new List<Entry>();
		}

		public Dictionary<ulong, Lobby> lobbies = new Dictionary<ulong, Lobby>();
		public List<Leaderboard> leaderboards = new List<Leaderboard>();
		ulong nextID = 1;

		internal Steam steam;

		public Friend AddFriend(ulong steamID, string personaName) {
			Friend friend = new Friend();
			friend.id = new SteamID(steamID);
			friend.name = personaName;
			friends.Add(friend);
			return friend;
		}

		internal Friend FindFriend(SteamID id) {
			return friends.Find(f => f.id == id);
		}

		/// <summary>A new lobby with its owner in it.</summary>
		public Lobby CreateLobby(SteamID owner) {
			Lobby lobby = new Lobby();
			lobby.id = new SteamID(0x0186000000000000UL + nextID++);
			lobby.owner = owner;
			lobby.members.Add(owner);
			lobbies[lobby.id.AsUInt64] = lobby;
			return lobby;
		}

		internal Lobby FindLobby(SteamID id) {
			Lobby lobby;
			lobbies.TryGetValue(id.AsUInt64, out lobby);
			return lobby;
		}

		/// <summary>A friend's invite to one of the friend's lobbies, delivered to the game at its next Steam.Update.</summary>
		public void Invite(Friend from, Lobby lobby) {
			if(steam != null) ((SteamMatchmaking)steam.Matchmaking).Invited(from.id, lobby.id);
		}

		internal Leaderboard FindLeaderboard(string name, bool create) {
			Leaderboard board = leaderboards.Find(b => b.name == name);
			if(board == null && create) {
				board = new Leaderboard();
				board.name = name;
				board.handle = nextID++;
				leaderboards.Add(board);
			}
			return board;
		}

		/// <summary>Keeps the user's best score on the board (created where missing); answers the user's rank there.</summary>
		public int Upload(string boardName, SteamID user, int score, int[] details) {
			Leaderboard board = FindLeaderboard(boardName, true);
			Entry entry = board.entries.Find(e => e.user == user);
			if(entry == null || score > entry.score) {
				board.entries.Remove(entry);
				entry = new Entry();
				entry.user = user;
				entry.score = score;
				entry.details = details;
				int at = board.entries.FindIndex(e => e.score < score);
				board.entries.Insert(at < 0 ? board.entries.Count : at, entry);
			}
			return board.entries.IndexOf(entry) + 1;
		}
	}
}
