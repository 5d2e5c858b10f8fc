// Stand-in for Unity's SocialPlatforms ILocalUser (the engine is not served by any registry).
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        bool underage { get; }

        void Authenticate(Action<bool> callback);
    }
}
