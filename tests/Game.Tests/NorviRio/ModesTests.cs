using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NorviRio.Core;
using Xunit;

namespace Game.Tests.NorviRio
{
    public class ModesTests
    {
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        [InlineData(6)]
        public void EachModeRunsWithBotsToGameOverAndStartsTheVotedMode(int modeID)
        {
            MatchHarness match = new MatchHarness(modeID);
            List<GameState> states = new List<GameState>();
            GameTeam duelWinner = GameTeam.None;
            match.Game.OnGameStateChanged += (previous, current) =>
            {
                states.Add(current);
                // The Duel's winner as the room reads it when the game is over.
                if (current == GameState.GameOver && match.Mode is GameModeDuel) { duelWinner = match.Mode.GetWinningTeam(); }
            };
            BotPlayerController first = match.AddBot(GameTeam.Team1);
            BotPlayerController second = match.AddBot(GameTeam.Team2);

            match.StartProgress();
            // The bots' play is random (the game seeds it from the clock). The first bot cannot
            // die, so neither the pit nor the second bot's shots can turn a round against it.
            match.Game.Engine.ExecuteCommand("/sv_god " + first.PlayerID + " true");
            Assert.Equal(2, match.Game.Pawns.Count);
            if (match.Mode.IsTeamBased)
            {
                Assert.NotEqual(first.Team, second.Team);
            }
            CharacterEntity pawn = (CharacterEntity)first.ControlledEntity;
            Vector2D spawn = pawn.Position;
            Assert.True(match.RunUntil(() => (pawn.Position - spawn).Magnitude > 2f, 10f));

            // The first bot kills the second once in every round, so each mode has a winner. Fuel
            // Frenzy scores the fuel cells a team carries: there the first bot's character picks
            // them up.
            Assert.True(match.RunUntil(() =>
            {
                CharacterEntity victim = second.ControlledEntity as CharacterEntity;
                if (match.Mode.State == GameState.Progress && second.RoundDeaths == 0 && victim != null && victim.CanTakeDamage)
                {
                    match.Kill(victim, first);
                }
                CharacterEntity carrier = first.ControlledEntity as CharacterEntity;
                if (match.Mode is GameModeFuelFrenzy && match.Mode.State == GameState.Progress && carrier != null && carrier.IsAlive)
                {
                    carrier.ReceiveMessage(new GrabFuelCellMessage());
                }
                return match.Mode.State == GameState.GameOver;
            }, 300f));
            Assert.True(first.Kills > 0);
            Assert.True(second.Deaths > 0);
            // The first bot won the Duel's rounds, so the Duel.
            Assert.Equal(match.Mode is GameModeDuel ? first.Team : GameTeam.None, duelWinner);
            Assert.Equal(new[] { GameState.Skirmish, GameState.Starting, GameState.Progress }, states.GetRange(0, 3).ToArray());

            // Leaving GameOver starts the mode that the vote picked, on the shipped map.
            IGameMode finished = match.Mode;
            Assert.True(match.RunUntil(() => match.Mode != finished, 60f));
            Assert.Equal(MatchHarness.MapID, match.Mode.MapID);
            Assert.Contains(match.Mode.ModeInfo.ID, new[] { 1, 2, 3, 4, 5, 6 });
        }
        [Fact]
        public void TheVoteAfterAModeWithOneMapOffersTheMapsOfTheOtherMode()
        {
            // The playlist holds Free For All, on one map, and Team Deathmatch, on three.
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(MatchHarness.FindRoot(), "tests/Game.Tests/NorviRio/Data/MatchStaticData.json")));
            data["playlists"].First(p => p.Value<int>("id") == MatchHarness.QuickPlayPlaylistID)["game_mode_list"] = "1,2";
            data["gamemodes"].First(m => m.Value<int>("id") == 2)["map_list"] = "2,3,4";
            string file = Path.Combine(Path.GetTempPath(), "vote-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, data.ToString());
            try
            {
                MatchHarness match = new MatchHarness(1, MatchHarness.QuickPlayPlaylistID, file);
                var voting = new MapVotingController(match.Game, match.Data.GetPlaylist(MatchHarness.QuickPlayPlaylistID), match.Data.GetGameMode(1), null);

                // The first choice is Free For All's map; the modes are shuffled for each later pass,
                // which may meet Free For All again.
                for (int i = 0; i < 20; i++)
                {
                    voting.CreateVoteChoices();
                    Assert.Equal(new[] { 1, 2, 2 }, voting.VoteChoices.Select(c => c.ModeID).ToArray());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
        [Fact]
        public void TheTrainingModeFollowsItsStepsToTheEnd()
        {
            MatchHarness match = new MatchHarness(7, MatchHarness.TrainingPlaylistID);
            List<string> roomCommands = new List<string>();
            match.Game.OnExecuteCommand += roomCommands.Add;
            BasePlayerController human = match.AddHuman();
            Assert.Equal(GameTeam.Team1, human.Team);
            Assert.Contains("/sv_set_loadout " + human.PlayerID + " 0", roomCommands);
            Assert.True(match.RunUntil(() => match.Mode.State == GameState.Skirmish, 1f));

            // The free play step starts the round and asks the room for enemies.
            match.Game.Engine.ExecuteCommand("/sv_set_ftue_step " + (int)Source.Core.FTUE.FTUEStepIndex.SpawnFreePlayEnemiesStep);
            Assert.Equal(GameState.Progress, match.Mode.State);
            Assert.Contains(roomCommands, c => c.StartsWith("/sv_create_bot_at "));
            BotPlayerController enemy = match.AddBot();
            Assert.Equal(GameTeam.Team2, enemy.Team);
            match.Game.RespawnAll();
            CharacterEntity victim = (CharacterEntity)enemy.ControlledEntity;

            match.Game.Engine.ExecuteCommand("/sv_set_ftue_step " + (int)Source.Core.FTUE.FTUEStepIndex.FreePlayStep);
            Assert.Contains("/sv_bot_difficulty tutorial", roomCommands);
            match.Kill(victim, human);
            Assert.Equal(1, match.Mode.Team1Score);
            Assert.True(match.RunUntil(() => victim.IsAlive, 10f));
            match.Kill(victim, human);
            match.Run(match.Game.Timestep);
            Assert.Equal(GameState.GameOver, match.Mode.State);
        }
    }
}
