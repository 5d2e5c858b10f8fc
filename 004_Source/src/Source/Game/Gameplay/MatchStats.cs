/*
 * Plain mutable holders for scoreboard data. A match has a layout and a list of teams, and each
 * team has a color, title, score and list of players. Each player carries rank, badge, name,
 * level, score, kills, deaths, assists and clan tag fields. Every list is created in its
 * constructor, so none is null after construction.
 */
using Source.Game.UI.Scoreboard;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Gameplay
{
    public class MatchStats
    {
        public bool IsInitialized;
        public ScoreboardViewLayout Layout;
        public List<MatchTeamStats> Teams;

        public MatchStats()
        {
            Teams = new List<MatchTeamStats>();
        }

        public void Clear()
        {
            IsInitialized = false;
            // Clear resets the layout to FreeForAll and empties Teams, but leaves the removed team
            // objects untouched.
            Layout = ScoreboardViewLayout.FreeForAll;
            Teams.Clear();
        }
    }

    public class MatchTeamStats
    {
        public int ListIndex;
        public Color Color;
        public string Title;
        public string Score;
        public List<MatchPlayerStats> Players;

        public MatchTeamStats()
        {
            Players = new List<MatchPlayerStats>();
        }
    }

    public class MatchPlayerStats
    {
        public int Index;
        public int BadgeID;
        public int Rank;
        public Color BackgroundColor;
        public Color TextColor;
        public string Name;
        public int Level;
        public int Score;
        public int Kills;
        public int Deaths;
        public int Assists;
        public string ClanName;
        public int ClanTagSymbol;
        public int ClanTagColor1;
        public int ClanTagColor2;
    }
}
