// Stand-in for Unity's default social platform (no platform account here): its local user is never signed in.
namespace UnityEngine.SocialPlatforms
{
    public class Local : ISocialPlatform
    {
        private readonly SignedOutUser _localUser = new SignedOutUser();

        public ILocalUser localUser
        {
            get { return _localUser; }
        }
    }
}
