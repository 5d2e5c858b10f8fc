// Stand-in for Unity's SocialPlatforms IUserProfile (the engine is not served by any registry).
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }
}
