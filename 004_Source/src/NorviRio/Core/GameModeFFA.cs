/*
 * Applies free-for-all rules: players have no team, the match goal is reached when any player's
 * KillScore reaches GoalLimit, and a tie means more than one player shares the top KillScore.
 */
using Neon.Core;

namespace NorviRio.Core
{
    /// <summary>
    /// Specific game mode behaviour for the FreeForAll game mode.
    /// </summary>
    public class GameModeFFA : GameModeBase<GameModeFFA, Data.GameModeNetState>
    {
        public GameModeFFA() : base()
        {
        }

        public override void OnPlayerAdded(BasePlayerController player)
        {
            base.OnPlayerAdded(player);
            // Set after base setup, so every added player ends up with GameTeam.None whatever the
            // base assigned.
            player.Team = GameTeam.None;
        }

        public override void OnPlayerDied(PlayerDeathInfo info)
        {
            base.OnPlayerDied(info);
        }

        /// <summary>
        /// Returns at the first player at or above GoalLimit; with no players it returns false.
        /// </summary>
        public override bool IsGoalReached()
        {
            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                if (GameInstance.Players[i].KillScore >= ModeInfo.GoalLimit)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// One pass keeps the current leader, and isTieCount counts later players who match the
        /// leader, resetting whenever someone higher appears. Scores 5,7,7 give leader 7 with count
        /// 1, so tied; scores 7,7,9 reset at 9, so not tied; no players gives false.
        /// </summary>
        public override bool IsTied()
        {
            BasePlayerController highestPlayer = null;
            int isTieCount = 0;
            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                if (highestPlayer == null || GameInstance.Players[i].KillScore > highestPlayer.KillScore)
                {
                    highestPlayer = GameInstance.Players[i];
                    isTieCount = 0;
                }
                else if (GameInstance.Players[i].KillScore == highestPlayer.KillScore)
                {
                    isTieCount += 1;
                }
            }
            return isTieCount > 0;
        }
    }
}
