// Stand-in for ManagedSteam's Steam class (the managed Steamworks wrapper). With no Steam client running (the start,
// and every test that starts none) Initialize throws SteamInitializeFailedException, as the real one does without a
// client, so the game's Steam ownership check refuses. Where a test's own call has started a client
// (SteamClient.Start), Initialize hands out a Steam whose parts work on that client in memory, and Update delivers
// the callbacks that their calls left pending.
using System;
using System.Collections.Generic;
using ManagedSteam.Exceptions;

namespace ManagedSteam
{
	public sealed class Steam
	{
		internal SteamClient client;
		internal List<Action> pending = new List<Action>();

		private Steam(SteamClient client) {
			this.client = client;
			Apps = new SteamApps(client);
			Cloud = new SteamCloud(client);
			Friends = new SteamFriends(this);
			Matchmaking = new SteamMatchmaking(this);
			Stats = new SteamStats(this);
			User = new SteamUser(client);
			Utils = new SteamUtils(client);
		}

		public static Steam Initialize() {
			if(SteamClient.running == null) throw new SteamInitializeFailedException("SteamAPI_Init() failed: the Steam client is not running.");
			return SteamClient.running.steam = new Steam(SteamClient.running);
		}

		// The game is taken to be started through the client, so it keeps running as it is.
		public static bool RestartAppIfNecessary(uint appID) {
			return false;
		}

		public event Action<Exception> ExceptionThrown;

		public IApps Apps { get; private set; }
		public ICloud Cloud { get; private set; }
		public IFriends Friends { get; private set; }
		public IMatchmaking Matchmaking { get; private set; }
		public IStats Stats { get; private set; }
		public IUser User { get; private set; }
		public IUtils Utils { get; private set; }

		/// <summary>Runs the callbacks pending since the last Update, in the order their calls were made.</summary>
		public void Update() {
			List<Action> now = pending;
			pending = new List<Action>();
			foreach(Action callback in now) callback();
		}

		/// <summary>Ends the game's connection to the client: no callback is delivered after it. The client keeps
		/// running, so a game started again initialises anew.</summary>
		public void Shutdown() {
			if(client.steam == this) client.steam = null;
			pending.Clear();
		}

		public void ReleaseManagedResources() {
			Shutdown();
		}
	}
}
