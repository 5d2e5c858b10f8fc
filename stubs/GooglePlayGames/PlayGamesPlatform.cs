// Stand-in for Google Play Games' PlayGamesPlatform (no Play Games services here): becomes the active social platform, whose user is never signed in.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform _instance;

        private readonly SignedOutUser _localUser = new SignedOutUser();

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PlayGamesPlatform();
                }
                return _instance;
            }
        }

        public ILocalUser localUser
        {
            get { return _localUser; }
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }
    }
}
