// Stand-in for UnityEngine.SocialPlatforms.IScore (Unity 4): one leaderboard entry; only the members called
// through the interface.
namespace UnityEngine.SocialPlatforms
{
	public interface IScore
	{
		int rank { get; }
		string formattedValue { get; }
	}
}
