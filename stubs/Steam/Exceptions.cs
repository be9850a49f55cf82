// Stand-in for ManagedSteam.Exceptions: the errors Steam.Initialize can raise; SteamManager catches each one.
using System;

namespace ManagedSteam.Exceptions
{
	public class AlreadyLoadedException : Exception
	{
	}

	public class SteamInitializeFailedException : Exception
	{
		public SteamInitializeFailedException(string message) : base(message) {}
	}

	public class SteamInterfaceInitializeFailedException : Exception
	{
	}
}
