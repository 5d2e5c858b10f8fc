using System;
using NorviRio.Core;
using NorviRio.Server;
using Xunit;

namespace Game.Tests.NorviRio
{
    /// <summary>
    /// Approval of offline clients by the room ID in their connect token.
    /// </summary>
    public sealed class ServerApprovalTests : IDisposable
    {
        private readonly ServerHarness _harness = new ServerHarness();

        public void Dispose()
        {
            _harness.Dispose();
        }

        [Fact]
        public void AnyRoomAndAGivenRoomAreJoinedAndAnUnknownRoomIsDenied()
        {
            _harness.Create(4).Start(false);
            ArmajetRoom room = _harness.Room();

            ServerTestClient any = _harness.Connect(1, NorviRioCore.AnyRoomID);
            ServerTestClient given = _harness.Connect(2, room.RoomID);
            ServerTestClient unknown = _harness.Connect(3, room.RoomID + 50);

            Assert.True(_harness.PumpUntil(() => any.InRoom && given.InRoom && unknown.Failed));
            Assert.Equal(room.RoomID, any.RoomID);
            Assert.Equal(room.RoomID, given.RoomID);
            Assert.False(unknown.InRoom);
        }

        [Fact]
        public void AFullRoomDeniesTheNextClientUntilTheServerAddsARoom()
        {
            // One player and no spectators fit in a room.
            _harness.Data.GetPlaylist(MatchHarness.QuickPlayPlaylistID).MaxPlayers = 1;
            _harness.Data.GetPlaylist(MatchHarness.QuickPlayPlaylistID).MaxSpectators = 0;
            _harness.Create(4).Start(false);
            ArmajetRoom room = _harness.Room();

            // Before the main loop has run, the only room is full.
            _harness.RunDispatcher = false;
            ServerTestClient first = _harness.Connect(1);
            Assert.True(_harness.PumpUntil(() => first.InRoom));
            ServerTestClient second = _harness.Connect(2);
            Assert.True(_harness.PumpUntil(() => second.Failed));
            Assert.False(second.InRoom);
            Assert.Single(room.Clients);

            // The main loop scales the playlist up by a room, which takes the next client.
            _harness.RunDispatcher = true;
            Assert.True(_harness.PumpUntil(() => _harness.Server.Server.Rooms.Count == 2));
            ServerTestClient third = _harness.Connect(3);
            Assert.True(_harness.PumpUntil(() => third.InRoom));
            Assert.Equal(_harness.Room(1).RoomID, third.RoomID);
        }
    }
}
