/*
 * Holds the payload of the last season's pending rewards, readable and settable through
 * ISeasonContext.
 */
using Source.Core.WebServices.Responses.User;

namespace Source.Game.UI.Menus.Leaderboard
{
    public class SeasonContext : ISeasonContext
    {
        public PendingRewardPayload LastSeasonData { get; set; }
    }
}
