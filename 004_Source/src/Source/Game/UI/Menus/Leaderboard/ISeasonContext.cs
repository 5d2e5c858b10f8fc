/*
 * Declares one settable PendingRewardPayload for last season's data.
 */
using Source.Core.WebServices.Responses.User;

namespace Source.Game.UI.Menus.Leaderboard
{
    public interface ISeasonContext
    {
        PendingRewardPayload LastSeasonData { get; set; }
    }
}
