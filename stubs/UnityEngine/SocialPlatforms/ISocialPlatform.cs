// Stand-in for Unity's SocialPlatforms ISocialPlatform (the engine is not served by any registry).
namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}
