// Stand-in for ManagedSteam's Steam class (the managed Steamworks wrapper): the Steam client is not running on
// this machine, so Initialize throws SteamInitializeFailedException, as the real one does without a client, and no
// Steam instance is ever made. The game's Steam ownership check therefore refuses.
using System;
using ManagedSteam.Exceptions;

namespace ManagedSteam
{
	public sealed class Steam
	{
		// Only Initialize could make one, and it cannot without a client.
		private Steam() {}

		public static Steam Initialize() {
			throw new SteamInitializeFailedException("SteamAPI_Init() failed: the Steam client is not running.");
		}

		// Without a client there is nothing to restart through, so the game keeps running as it is.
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

		public void Update() {}

		public void Shutdown() {}

		public void ReleaseManagedResources() {}
	}
}
