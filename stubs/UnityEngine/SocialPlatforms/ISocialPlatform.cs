// Stand-in for UnityEngine.SocialPlatforms.ISocialPlatform (Unity 4): the social platform the game installs in
// Social.Active (its WebSocial); only the members called through the interface.
namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}
}
