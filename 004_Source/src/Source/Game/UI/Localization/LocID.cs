/*
 * Numeric IDs of localized strings: team names at 10 and 11, standing texts from 101 to 104, then
 * each game mode from 105 as a _mode ID followed by its _goal ID one higher.
 */
namespace Source.Game.UI.Localization
{
    public enum LocID
    {
        TeamOne = 10,
        TeamTwo = 11,
        standing_winning = 101,
        standing_losing = 102,
        standing_tied = 103,
        standing_spectating = 104,
        DM_mode = 105,
        DM_goal = 106,
        TDM_mode = 107,
        TDM_goal = 108,
        CTF_mode = 109,
        CTF_goal = 110,
        DOM_mode = 111,
        DOM_goal = 112,
        DUEL_mode = 113,
        DUEL_goal = 114,
        SR_mode = 115,
        SR_goal = 116,
        CTN_mode = 117,
        CTN_goal = 118,
    }
}
