// Stand-in for Unity's SocialPlatforms UserState (the engine is not served by any registry).
namespace UnityEngine.SocialPlatforms
{
    public enum UserState
    {
        Online,
        OnlineAndAway,
        OnlineAndBusy,
        Offline,
        Playing
    }
}
