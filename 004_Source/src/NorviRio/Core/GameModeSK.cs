/*
 * Gives the opposing team points whenever a player dies outside Skirmish, with more points for
 * victims on a streak: a streak of 3 or more yields the streak minus one, so 5 gives 4 points,
 * while 0 to 2 gives 1.
 */
using Neon.Core;

namespace NorviRio.Core
{
    /// <summary>
    /// Specific game mode behaviour for the Stockpile game mode.
    /// </summary>
    public class GameModeSK : GameModeTeamBase<GameModeSK, Data.GameModeNetState>
    {
        public GameModeSK() : base()
        {
        }

        public override void OnPlayerDied(PlayerDeathInfo info)
        {
            base.OnPlayerDied(info);

            if (State != GameState.Skirmish)
            {
                int numScore = 1;
                if (info.Victim.KillStreak >= 3)
                {
                    numScore = info.Victim.KillStreak-1;
                }

                // Any victim not on Team1 gives the points to Team1.
                var scoringTeam = info.Victim.Team == GameTeam.Team1 ? GameTeam.Team2 : GameTeam.Team1;
                while (numScore-- > 0)
                {
                    AddScore(scoringTeam);
                }
            }
        }
    }
}
