/*
 * Scoreboard arrangement; FreeForAll and TwoTeam are the only two values.
 */
using SYBEVAN.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;
using Source.Game.Data;

namespace Source.Game.UI.Scoreboard
{
    public enum ScoreboardViewLayout
    {
        FreeForAll,
        TwoTeam
    }
}
