// Stand-in for UnityEngine.SocialPlatforms.IAchievement (Unity 4): an achievement's progress; nothing is called
// through the interface, the game only passes it around.
namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
	}
}
