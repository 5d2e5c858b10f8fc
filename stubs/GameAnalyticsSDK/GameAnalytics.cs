// Stand-in for the GameAnalytics SDK (not served by any registry): the game only names its namespace, so nothing is sent anywhere.
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
    }
}
