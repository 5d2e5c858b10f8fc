/*
 * Outside Skirmish, a kill by an opponent scores a point for the killer's team, a death with no
 * instigator costs the victim's team a point, and kills within the same team change nothing.
 */
using Neon.Core;

namespace NorviRio.Core
{
    public class GameModeTDM : GameModeTeamBase<GameModeTDM, Data.GameModeNetState>
    {
        public GameModeTDM() : base()
        {
        }

        public override void OnPlayerDied(PlayerDeathInfo info)
        {
            base.OnPlayerDied(info);

            if (State != GameState.Skirmish)
            {
                if (info.Instigator != null)
                {
                    if (!info.Instigator.CompareTeam(info.Victim))
                    {
                        AddScore(info.Instigator.Team);
                    }
                }
                else
                {
                    RemoveScore(info.Victim.Team);
                }
            }
        }
    }
}
