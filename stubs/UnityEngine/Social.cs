// Stand-in for UnityEngine.Social (Unity 4): holds the active social platform (the game sets its own WebSocial)
// and forwards localUser to it.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		public static ISocialPlatform Active { get; set; }

		public static ILocalUser localUser {
			get { return Active.localUser; }
		}
	}
}
