// Stand-in for Unity's SocialPlatforms IAchievementDescription (the engine is not served by any registry): named by the game's platform code, never filled.
namespace UnityEngine.SocialPlatforms
{
    public interface IAchievementDescription
    {
    }
}
