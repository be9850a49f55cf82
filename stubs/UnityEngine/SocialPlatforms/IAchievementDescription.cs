// Stand-in for UnityEngine.SocialPlatforms.IAchievementDescription (Unity 4): an achievement's description;
// nothing is called through the interface, the game only passes arrays of it around.
namespace UnityEngine.SocialPlatforms
{
	public interface IAchievementDescription
	{
	}
}
