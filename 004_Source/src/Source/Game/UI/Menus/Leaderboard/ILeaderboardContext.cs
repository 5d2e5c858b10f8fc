/*
 * Declares leaderboard access: a local user ID, cached data and a settable new-season flag.
 * Listeners register a LeaderboardReceivedHandler, call UpdateLeaderboard, and unregister the same
 * handler.
 */
namespace Source.Game.UI.Menus.Leaderboard
{
    public delegate void LeaderboardReceivedHandler(LeaderboardContextData leaderboardData);
    
    public interface ILeaderboardContext
    {        
        int LocalUserID { get; }
        LeaderboardContextData CachedLeaderboardData { get; }
        bool IsNewSeason { get; set; }
        void RegisterForLeaderboardUpdates(LeaderboardReceivedHandler onSeasonDataReceived);        
        void UnRegisterForLeaderboardUpdates(LeaderboardReceivedHandler onSeasonDataReceived);
        void UpdateLeaderboard();
    }
}
