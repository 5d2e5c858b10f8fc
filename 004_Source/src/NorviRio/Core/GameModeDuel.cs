using Neon.Core;

namespace NorviRio.Core
{
    /// <summary>
    /// Specific game mode behaviour for the Duel game mode.
    /// </summary>
    public class GameModeDuel : GameModeTeamBase<GameModeDuel, Data.GameModeNetState>
    {
        public GameModeDuel() : base()
        {
        }

        public override bool CanHealthRegen => false;

        public override bool SingleUseLoadouts => true;

        public override bool OvertimeIsSuddenDeath => true;

        public override void Initialize()
        {
            // These exclusions must be added before base.Initialize so they are in place when it
            // runs.
            _excludeItemSpawnAnchors.Add(SpawnItemType.Invisibility);
            _excludeItemSpawnAnchors.Add(SpawnItemType.DoubleDamage);
            _excludeItemSpawnAnchors.Add(SpawnItemType.PerkCharge);

            base.Initialize();
        }

        public override void OnPlayerDied(PlayerDeathInfo info)
        {
            base.OnPlayerDied(info);

            // we're actually use RoundDeaths here to track the # of rounds needed to win
            // by "dying"
            if (State != GameState.Skirmish)
            {
                // Each death in a real round marks the victim's current loadout as used, so
                // SingleUseLoadouts stops it being picked again; skirmish deaths do not consume
                // loadouts.
                info.Victim.SetLoadoutAsUsed(info.Victim.SelectedLoadoutIndex);
            }
        }
        
        public override bool IsGoalReached()
        {
            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                // The goal is measured in RoundDeaths, so the match ends as soon as any player
                // reaches GoalLimit.
                if (GameInstance.Players[i].RoundDeaths >= ModeInfo.GoalLimit)
                {
                    return true;
                }
            }
            return false;
        }
        public override bool IsTied()
        {
            // With no players, or with just one, the result stays true. The -1 sentinel assumes
            // RoundDeaths is never negative.
            bool isTied = true;
            int prevTeamScore = -1;
            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                if (prevTeamScore == -1)
                {
                    prevTeamScore = GameInstance.Players[i].RoundDeaths;
                }
                else if (GameInstance.Players[i].RoundDeaths != prevTeamScore)
                {
                    isTied = false;
                }
            }
            return isTied;
        }

        public override GameTeam GetWinningTeam()
        {
            // Once the final round is played the match's winner is the team with more rounds won;
            // the round's deaths below were reset as the round ended.
            if (IsFinalRound())
            {
                return base.GetWinningTeam();
            }
            GameTeam winningTeam = GameTeam.None;
            // The error is only logged. With fewer than two players, the one left (if any) wins.
            if (GameInstance.Players.Count < 2)
            {
                return GameInstance.Players.Count == 1 ? GameInstance.Players[0].Team : winningTeam;
            }
            if (GameInstance.Players.Count > 2)
            {
                Engine.Logger.LogError("More than 2 players in a duel!");
            }
            //the person with the lowest death count wins the round / with less than, so if there's a tie, nobody wins
            if (GameInstance.Players[0].RoundDeaths < GameInstance.Players[1].RoundDeaths)
            {
                winningTeam = GameInstance.Players[0].Team;
            }
            else if (GameInstance.Players[1].RoundDeaths < GameInstance.Players[0].RoundDeaths)
            {
                winningTeam = GameInstance.Players[1].Team;
            }

            return winningTeam;
        }

        /// <summary>
        /// Is this round the final round of the the game mode?
        /// </summary>
        public override bool IsFinalRound()
        {
            //ModeInfo.MaxRounds will always be odd, so dividing by 2 gives us the number of the last round
            //which is the disired condition of this function
            var threshhold = (ModeInfo.MaxRounds + 1) / 2;
            // With MaxRounds 5 the threshold is (5+1)/2 = 3, so a team on 3 wins is playing or has
            // played its final round.
            return Team1Score >= threshhold || Team2Score >= threshhold;
        }
    }
}
