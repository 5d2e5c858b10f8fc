// Stand-in for a platform's local user (no platform account here): sign-in always answers not signed in.
using System;

namespace UnityEngine.SocialPlatforms
{
    public class SignedOutUser : ILocalUser
    {
        public string userName
        {
            get { return string.Empty; }
        }

        public string id
        {
            get { return string.Empty; }
        }

        public bool authenticated
        {
            get { return false; }
        }

        public bool underage
        {
            get { return false; }
        }

        public void Authenticate(Action<bool> callback)
        {
            callback?.Invoke(false);
        }
    }
}
