// Stand-in for UnityEngine.SocialPlatforms.Range (Unity 4): the rank range of a leaderboard query; the game only
// stores it on its own leaderboard object and names no member.
namespace UnityEngine.SocialPlatforms
{
	public struct Range
	{
	}
}
