// Stand-in for UnityEngine.SocialPlatforms.ILocalUser (Unity 4): the signed-in player; only the members called
// through the interface.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}
