// Stand-in for Unity's UnityEngine.SocialPlatforms: the local user's interface.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}
