// Stand-in for UnityEngine.SocialPlatforms.ILeaderboard (Unity 4): a leaderboard query and its loaded scores;
// only the members called through the interface.
namespace UnityEngine.SocialPlatforms
{
	public interface ILeaderboard
	{
		string id { get; }
	}
}
