using System;
using System.IO;
using System.Linq;
using Backend;
using Game.Tests.NorviRio;
using Newtonsoft.Json.Linq;
using NorviRio.Core;
using NorviRio.Server;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads.Authentication;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The match server with authentication: it registers with the backend stand-in on 127.0.0.1
    /// through the game's APIService, creates, updates and destroys its rooms there, and sends the
    /// scores of its matches.
    /// </summary>
    public sealed class ServerBackendTests : IDisposable
    {
        private readonly ServerHarness _harness = new ServerHarness();
        private readonly BackendServer _backend;
        private readonly JObject _staticData;

        public ServerBackendTests()
        {
            _staticData = JObject.Parse(File.ReadAllText(_harness.StaticDataFile));
            _backend = new BackendServer(0, _harness.StaticDataFile);
            _backend.Start();
        }

        public void Dispose()
        {
            _harness.Dispose();
            _backend.Dispose();
        }

        private JObject BackendRoom(int roomID)
        {
            lock (_backend.Store.Lock)
            {
                return _backend.Store.Rooms.TryGetValue(roomID, out JObject room) ? (JObject)room.DeepClone() : null;
            }
        }

        [Fact]
        public void AuthenticatedServerKeepsItsRoomsOnTheBackend()
        {
            var settings = new APISettings(_backend.URL, "StaticData", _backend.URL, _backend.URL, "1", 1, AuthenticationType.Standard);
            var api = new APIService(_harness.Log, _harness.Storage, new GameCache(), _harness.Data, settings, _harness.Dispatcher);
            _harness.Create(4, api, false).Start(1, true, false, false);

            // The server registers, then its public room is made by the backend.
            Assert.True(_harness.PumpUntil(() => _harness.Server.Authenticated && _harness.Server.Server.Rooms.Count == 1), "no authenticated room");
            ArmajetRoom room = _harness.Room();
            Assert.Equal(_harness.Server.ServerID, room.ServerID);
            Assert.NotNull(BackendRoom(room.RoomID));

            // A user the backend knows is approved with the backend's data, and the room reports it.
            BackendUser user;
            lock (_backend.Store.Lock)
            {
                user = _backend.Store.CreateUser("device-1", null, _staticData);
            }
            ServerTestClient client = _harness.Connect(user.UserID, NorviRioCore.AnyRoomID, user.Token);
            Assert.True(_harness.PumpUntil(() => client.InRoom), "the user was not approved");
            Assert.True(_harness.Server.GetUserData(room.Clients[0]).IsAuthenticated);
            Assert.True(_harness.PumpUntil(() => BackendRoom(room.RoomID)?.Value<int?>("current_spectators") == 1), "the room did not report its client");

            // A wrong token is denied.
            ServerTestClient impostor = _harness.Connect(user.UserID + 100, NorviRioCore.AnyRoomID, "wrong");
            Assert.True(_harness.PumpUntil(() => impostor.Failed));

            // A custom room is made on request, and destroyed once its last client has left.
            BackendUser host;
            lock (_backend.Store.Lock)
            {
                host = _backend.Store.CreateUser("device-2", null, _staticData);
            }
            ServerTestClient hostClient = _harness.Connect(host.UserID, NorviRioCore.CreateCustomGameRoomID, host.Token, new byte[] { 1, (byte)MatchHarness.MapID, 2, 0, 1 });
            Assert.True(_harness.PumpUntil(() => hostClient.InRoom), "no custom room");
            ArmajetRoom custom = _harness.Room(1);
            Assert.True(custom.IsCustom);
            Assert.Equal(host.UserID, custom.HostID);
            Assert.Equal(custom.RoomID, hostClient.RoomID);
            Assert.NotNull(BackendRoom(custom.RoomID));

            hostClient.Client.Disconnect();
            Assert.True(_harness.PumpUntil(() => _harness.Server.Server.Rooms.Count == 1 && BackendRoom(custom.RoomID) == null), "the custom room was not destroyed");
            Assert.True(custom.IsDestroyed);
        }

        [Fact]
        public void ACustomRoomTheBackendFailsToCreateDeniesItsHost()
        {
            var settings = new APISettings(_backend.URL, "StaticData", _backend.URL, _backend.URL, "1", 1, AuthenticationType.Standard);
            var api = new APIService(_harness.Log, _harness.Storage, new GameCache(), _harness.Data, settings, _harness.Dispatcher);
            _harness.Create(4, api, false).Start(1, true, false, false);
            Assert.True(_harness.PumpUntil(() => _harness.Server.Authenticated && _harness.Server.Server.Rooms.Count == 1), "no authenticated room");

            BackendUser host;
            lock (_backend.Store.Lock)
            {
                host = _backend.Store.CreateUser("device-2", null, _staticData);
                // A stored room whose code cannot be read makes the backend answer room creation with an error.
                _backend.Store.Rooms[999] = new JObject { ["room_code"] = new JArray() };
            }
            ServerTestClient hostClient = _harness.Connect(host.UserID, NorviRioCore.CreateCustomGameRoomID, host.Token, new byte[] { 1, (byte)MatchHarness.MapID, 2, 0, 1 });

            // The host is denied at once instead of waiting for a room that never comes.
            Assert.True(_harness.PumpUntil(() => hostClient.Failed), "the host was left waiting");
            Assert.False(hostClient.InRoom);
            Assert.Equal(1, _harness.Server.Server.Rooms.Count);
        }

        [Fact]
        public void AMatchPlayedOnTheAuthenticatedServerCountsInThePlayersTotals()
        {
            var settings = new APISettings(_backend.URL, "StaticData", _backend.URL, _backend.URL, "1", 1, AuthenticationType.Standard);
            var api = new APIService(_harness.Log, _harness.Storage, new GameCache(), _harness.Data, settings, _harness.Dispatcher);
            // Room commands allowed, as the match's end is one.
            _harness.Create(4, api, false).Start(1, true, true, false);
            Assert.True(_harness.PumpUntil(() => _harness.Server.Authenticated && _harness.Server.Server.Rooms.Count == 1), "no authenticated room");
            ArmajetRoom room = _harness.Room();
            BackendUser user;
            lock (_backend.Store.Lock)
            {
                user = _backend.Store.CreateUser("device-1", null, _staticData);
                user.Profile["valor"] = 7;
            }

            // The player joins, gets a character once the countdown is over, and is killed (a room command).
            ServerTestClient client = _harness.Connect(user.UserID, NorviRioCore.AnyRoomID, user.Token);
            Assert.True(_harness.PumpUntil(() => client.InRoom && room.GameInstance.GameMode.State != GameState.Idle), "the user was not approved");
            client.RequestJoin();
            Assert.True(_harness.PumpUntil(() => room.GameInstance.GameMode.State == GameState.Starting && client.JoinApproved == true), "the match did not start");
            client.SelectLoadout(0);
            Assert.True(_harness.PumpUntil(() => client.Player?.ControlledEntity != null, 20000), "no character for the player");
            BasePlayerController player = room.GameInstance.FindPlayerByID(client.PlayerID);
            client.SendChat("/sv_kill " + client.PlayerID);
            Assert.True(_harness.PumpUntil(() => player.Deaths > 0), "the player was not killed");

            // The match's end sends each player's stats to the backend, which adds them to the totals.
            client.SendChat("/sv_end_game");
            Assert.True(_harness.PumpUntil(() => client.RoundStats > 0), "the match did not end");
            lock (_backend.Store.Lock)
            {
                Assert.Equal(1, user.Profile.Value<int>("total_games"));
                Assert.Equal(player.Kills, user.Profile.Value<int>("total_kills"));
                Assert.Equal(player.Deaths, user.Profile.Value<int>("total_deaths"));
                Assert.Equal(player.Score, user.Profile.Value<int>("total_score"));
                // And the gold it earned: one a kill and one for the result, in the test data.
                Assert.Equal(500 + player.Kills + 1, user.Profile.Value<int>("gold"));
                // The valor it had is raised by what the match earned alone.
                Assert.Equal(7 + player.ValorDelta, user.Profile.Value<int>("valor"));
                // The challenge that counts deaths reached its first level.
                Assert.Equal(1, user.Data["challenges"].First(c => c.Value<int>("id") == 2).Value<int>("current_level"));
            }
        }
    }
}
