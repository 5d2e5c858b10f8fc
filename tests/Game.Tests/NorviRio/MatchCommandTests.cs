/*
 * Sends server console commands through the engine of a two-bot match and checks their effect on
 * scores, damage, airstrikes and time scale. It then checks that an unknown command, a non-numeric
 * argument and a missing argument leave the scores at 3 and 4.
 */
using NorviRio.Core;
using Xunit;

namespace Game.Tests.NorviRio
{
    public class MatchCommandTests
    {
        [Fact]
        public void ConsoleCommandsChangeTheMatchAndUnknownOrMalformedOnesAreRefused()
        {
            MatchHarness match = new MatchHarness(2);
            BotPlayerController first = match.AddBot(GameTeam.Team1);
            BotPlayerController second = match.AddBot(GameTeam.Team2);
            match.StartProgress();
            // The teams are set again after StartProgress, so the kill below is between opposing
            // teams.
            first.Team = GameTeam.Team1;
            second.Team = GameTeam.Team2;
            CharacterEntity pawn = (CharacterEntity)second.ControlledEntity;
            // The pawn must be able to take damage first, so that surviving the kill below is owed
            // to the god command and not to CanTakeDamage being false.
            Assert.True(match.RunUntil(() => pawn.CanTakeDamage, 3f));

            match.Game.Engine.ExecuteCommand("/sv_set_scores 3 4");
            Assert.Equal(3, match.Mode.Team1Score);
            Assert.Equal(4, match.Mode.Team2Score);

            match.Game.Engine.ExecuteCommand("/sv_god " + second.PlayerID + " true");
            match.Kill(pawn, first);
            Assert.True(pawn.IsAlive);
            Assert.Equal(0, first.Kills);

            match.Game.Engine.ExecuteCommand("/sv_airstrike " + first.PlayerID + " 1004");
            // The command announces the strike with exactly one message, and its projectiles
            // appear later in game time.
            Assert.Equal(1, match.Room.SentCount((ushort)GameMessageType.AirstrikeInbound));
            Assert.True(match.RunUntil(() => match.Game.Projectiles.Count > 0, 10f));

            match.Game.Engine.ExecuteCommand("/sv_set_timescale 0.5");
            Assert.Equal(0.5f, match.Game.TimeScale);

            match.Game.Engine.ExecuteCommand("/sv_no_such_command 1 2");
            match.Game.Engine.ExecuteCommand("/sv_set_scores one 2");
            match.Game.Engine.ExecuteCommand("/sv_set_scores 5");
            Assert.Equal(3, match.Mode.Team1Score);
            Assert.Equal(4, match.Mode.Team2Score);
        }
    }
}
