// Stand-in for UnityEngine.SocialPlatforms' UserState, UserScope and TimeScope (Unity 4): the game only stores
// values of them on its own leaderboard and user objects and names no member.
namespace UnityEngine.SocialPlatforms
{
	public enum UserState
	{
	}

	public enum UserScope
	{
	}

	public enum TimeScope
	{
	}
}
