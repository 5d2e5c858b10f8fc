/*
 * Carries the lobby summary as plain data: match and mode text, a mode icon, five boxed stats, and
 * gold, deaths, assists and accuracy.
 */
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby
{
    public struct LobbySummaryData
    {
        public string MatchResult;
        public Sprite ModeIcon;
        public string GameMode;
        public string MapName;
        public LobbySummaryBoxData Score;
        public LobbySummaryBoxData Kills;
        public LobbySummaryBoxData KillDeathRatio;
        public LobbySummaryBoxData Streak;
        public LobbySummaryBoxData Medals;
        public int Gold;
        public int Deaths;
        public int Assists;
        public float Accuracy;
    }

    /// <summary>
    /// Each box holds this round's value, a new-best flag, and previous and current career figures,
    /// all as floats.
    /// </summary>
    public struct LobbySummaryBoxData
    {
        public float Round;
        public bool NewBest;
        public float PreviousCareer;
        public float Career;
    }
}
