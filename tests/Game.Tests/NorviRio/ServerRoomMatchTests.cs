using System;
using System.Linq;
using NorviRio.Core;
using NorviRio.Server;
using Source.Core.FTUE;
using Xunit;

namespace Game.Tests.NorviRio
{
    /// <summary>
    /// The match server as the loopback start runs it: approval into a room, a player for the
    /// client, its input, snapshots, bots, and the match to its end; and the room commands.
    /// </summary>
    public sealed class ServerRoomMatchTests : IDisposable
    {
        private readonly ServerHarness _harness = new ServerHarness();

        public void Dispose()
        {
            _harness.Dispose();
        }

        private ServerTestClient JoinAsPlayer(int userID)
        {
            ServerTestClient client = _harness.Connect(userID);
            Assert.True(_harness.PumpUntil(() => client.InRoom), "the client did not join a room");
            // The client asks to play once the room has left its idle state, as its lobby does.
            Assert.True(_harness.PumpUntil(() => _harness.Room().GameInstance.GameMode.State != GameState.Idle));
            client.RequestJoin();
            Assert.True(_harness.PumpUntil(() => client.JoinApproved.HasValue), "no answer to the join request");
            Assert.True(client.JoinApproved);
            return client;
        }

        /// <summary>
        /// The loopback service starts the tutorial with the training playlist as the only one.
        /// </summary>
        private ArmajetRoom StartTutorialRoom()
        {
            _harness.Create(1);
            _harness.Server.Playlists.Clear();
            _harness.Server.Playlists.Add(_harness.Data.GetPlaylist(MatchHarness.TrainingPlaylistID));
            _harness.Server.Start(false);
            return _harness.Room();
        }

        [Fact]
        public void LoopbackTutorialPlaysToItsEndWithBots()
        {
            ArmajetRoom room = StartTutorialRoom();

            // The tutorial's player plays at once, with its character in the snapshots.
            ServerTestClient client = JoinAsPlayer(42);
            Assert.Equal(room.RoomID, client.RoomID);
            Assert.True(_harness.PumpUntil(() => client.Player != null && client.Player.ControlledEntity != null), "no character for the player");
            Assert.Equal("Recruit", client.Player.Name);

            // The tutorial client drives its steps with commands; the free play step makes the
            // mode ask the room for two still bots.
            client.SendChat("/sv_set_ftue_step " + (int)FTUEStepIndex.SpawnFreePlayEnemiesStep);
            // The room runs the mode's commands on its own thread: the difficulty follows the bots.
            Assert.True(_harness.PumpUntil(() => room.GameInstance.Bots.Count == 2 && room.GameInstance.Bots.ToArray().All(bot => bot.Behavior == BotBehavior.Still)), "the room made no still bots");
            Assert.Equal(GameState.Progress, room.GameInstance.GameMode.State);
            Assert.All(room.GameInstance.Bots.ToArray(), bot => Assert.Equal(BotBehavior.Still, bot.Behavior));
            Assert.All(room.GameInstance.Bots.ToArray(), bot => Assert.NotNull(bot.ControlledEntity));

            // With a rifle given, the client's input fires it on the server.
            client.SendChat("/sv_give_weapon " + client.PlayerID + " " + MatchHarness.RifleID);
            BasePlayerController serverPlayer = room.GameInstance.FindPlayerByID(client.PlayerID);
            Assert.True(_harness.PumpUntil(() =>
            {
                client.SendInput(new PlayerInputState { Fire = true, Angle = 0f });
                return serverPlayer.TotalShotsFired > 0;
            }), "the input did not fire the weapon");

            // The tutorial's last command ends the match, and the client gets its results.
            client.SendChat("/sv_end_game");
            Assert.True(_harness.PumpUntil(() => client.RoundStats > 0), "the match did not end");
            Assert.True(_harness.PumpUntil(() => room.GameInstance.GameMode.State == GameState.GameOver));
        }

        [Fact]
        public void ATutorialPlayerWhoJoinedTheIdleRoomGetsACharacterWhenTheSkirmishBegins()
        {
            ArmajetRoom room = StartTutorialRoom();

            // The room's mode holds still (joins need its first tick) while the client joins and
            // asks to play, so the player comes while the room is Idle.
            Assert.True(_harness.PumpUntil(() => room.RoomTime > 0));
            room.IsPaused = true;
            ServerTestClient client = _harness.Connect(42);
            Assert.True(_harness.PumpUntil(() => client.InRoom), "the client did not join a room");
            client.RequestJoin();
            Assert.True(_harness.PumpUntil(() => client.JoinApproved.HasValue), "no answer to the join request");
            Assert.Equal(GameState.Idle, room.GameInstance.GameMode.State);

            room.IsPaused = false;
            Assert.True(_harness.PumpUntil(() => client.Player != null && client.Player.ControlledEntity != null), "no character for the player");
            Assert.Equal(GameState.Skirmish, room.GameInstance.GameMode.State);
        }

        [Fact]
        public void LoopbackQuickPlayFillsTheMatchWithBotsAndSpawnsThePlayer()
        {
            // Two players are needed to start, so the match stays in its skirmish.
            _harness.Data.GetPlaylist(MatchHarness.QuickPlayPlaylistID).MinPlayers = 2;
            _harness.Create(1).Start(false);
            ArmajetRoom room = _harness.Room();

            ServerTestClient client = JoinAsPlayer(42);
            Assert.True(_harness.PumpUntil(() => room.GameInstance.Players.Count == 7), "the match was not filled with bots");
            Assert.Equal(6, room.GameInstance.Bots.Count);

            // The client knows its player's loadouts, then picks one, and its character comes.
            int loadouts = room.GameInstance.FindPlayerByID(client.PlayerID).Loadouts.Count;
            Assert.True(loadouts > 0);
            Assert.Equal(loadouts, client.LoadoutCounts[client.PlayerID]);
            client.SelectLoadout(0);
            Assert.True(_harness.PumpUntil(() => client.Player != null && client.Player.ControlledEntity != null), "no character for the player");
            Assert.Equal("Player42", client.Player.Name);
            Assert.Equal(GameState.Skirmish, room.GameInstance.GameMode.State);
        }

        [Fact]
        public void RoomCommandsFromAnAllowedUserChangeTheMatch()
        {
            _harness.Create(4).Start(1, false, true, false);
            ArmajetRoom room = _harness.Room();
            ServerTestClient client = JoinAsPlayer(7);
            // The match fills with bots as it starts its countdown.
            Assert.True(_harness.PumpUntil(() => room.GameInstance.GameMode.State == GameState.Starting && room.GameInstance.Bots.Count == 6), "the match was not filled with bots");

            client.SendChat("/sv_remove_bot 2");
            Assert.True(_harness.PumpUntil(() => room.GameInstance.Bots.Count == 4));
            client.SendChat("/sv_add_bot 1");
            Assert.True(_harness.PumpUntil(() => room.GameInstance.Bots.Count == 5));
            client.SendChat("/sv_end_game");
            Assert.True(_harness.PumpUntil(() => room.GameInstance.GameMode.State == GameState.GameOver));

            // Plain chat goes to the room's clients.
            client.SendChat("hello");
            Assert.True(_harness.PumpUntil(() => client.Chat.Contains("hello")));
        }

        [Fact]
        public void RoomCommandsFromANonAdminWithCheatsOffAreRefused()
        {
            _harness.Create(4).Start(false);
            ArmajetRoom room = _harness.Room();
            ServerTestClient client = JoinAsPlayer(7);
            Assert.True(_harness.PumpUntil(() => room.GameInstance.Bots.Count == 6));

            client.SendChat("/sv_remove_bot 2");
            client.SendChat("/sv_end_game");
            client.SendChat("marker");
            Assert.True(_harness.PumpUntil(() => client.Chat.Contains("marker")));
            Assert.Equal(6, room.GameInstance.Bots.Count);
            Assert.NotEqual(GameState.GameOver, room.GameInstance.GameMode.State);
            Assert.DoesNotContain("/sv_end_game", client.Chat);
        }
    }
}
