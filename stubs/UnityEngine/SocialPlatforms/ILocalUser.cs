// Stand-in for UnityEngine.SocialPlatforms.ILocalUser: the player on this device and their sign-in.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}
