// Stand-in for UnityEngine.SocialPlatforms.IUserProfile (Unity 4): a player's profile; only the members called
// through the interface.
namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}
}
