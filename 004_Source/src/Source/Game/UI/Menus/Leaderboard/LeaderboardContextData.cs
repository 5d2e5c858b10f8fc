/*
 * Mutable container shared by LeaderboardContext and its listeners, holding season info, user,
 * clan and friend arrays, a clan lookup by ID, and a receive timestamp.
 */
using System.Collections.Generic;
using Source.Core.WebServices.Responses.User;
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class LeaderboardContextData
    {
        public SeasonData SeasonData { get; set; }
        public ProfileData[] Users { get; set; }
        public ClanData[] Clans { get; set; }
        public ProfileData[] Friends { get; set; }
        
        public Dictionary<int, ClanData> ClanLookup { get; set; }
        
        public long ReceivedTimestamp;
    }
}
