using SYBEVAN.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;
using Source.Game.Gameplay.GameStates;
using Source.Game.Gameplay.Network;
using Source.Core.UI.Components;
using Source.Game.UI.Navigation.Data;
using Source.Core.App;
using Source.Game.Data;

namespace Source.Game.UI.Scoreboard
{
    /// <summary>
    /// Chooses between one shared list and a list split into two teams.
    /// </summary>
    public enum ScoreboardViewLayout
    {
        FreeForAll,
        TwoTeam
    }
}
