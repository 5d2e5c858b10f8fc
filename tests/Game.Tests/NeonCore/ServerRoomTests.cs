/*
 * Runs a real GameServer and GameClient over loopback to check a ServerRoomBase subclass end to
 * end. A joined client must receive a spawned entity and its later values. A client added and
 * removed before the room starts must not stay in the room. A room message listener must receive a
 * client message. Each test wires OnClientConnected to the room before anyone connects, and
 * Dispose disconnects the client before stopping the server.
 */
using System;
using System.Collections.Generic;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.IO;
using Neon.Core.Server;
using Xunit;

namespace Game.Tests.NeonCore
{
    public sealed class ServerRoomTests : IDisposable
    {
        /// <summary>
        /// One entity type, named Counter, is loaded into both entity tables, so index 0 and the
        /// spawned copy resolve to the same class on the server and on the client.
        /// </summary>
        private const string Manifest = "[{\"$type\":\"Game.Tests.NeonCore.RoomTestEntity, Game.Tests\",\"Name\":\"Counter\",\"GUID\":\"counter-guid\"}]";

        /// <summary>
        /// Spawns one entity on its first tick and counts ticks into its Value.
        /// </summary>
        public sealed class CountingRoom : ServerRoomBase
        {
            /// <summary>
            /// Incremented by OnTick and read by the tests while they wait; volatile keeps those
            /// reads current.
            /// </summary>
            public volatile int Ticks;
            public RoomTestEntity Counter;

            public override void OnTick(float dt)
            {
                if (Counter == null)
                {
                    // Index 0 is the manifest's only entry, and the null check makes the spawn
                    // happen once, on the first tick.
                    Counter = (RoomTestEntity)Server.EntityTable.Instantiate(0);
                    Spawn(Counter);
                }
                // Value follows the tick count, so it is 5 after the fifth tick and grows with
                // every snapshot.
                Counter.Value = ++Ticks;
            }
        }

        private readonly byte[] _key = NetTestKit.NewKey();
        private readonly GameServer _server;
        private readonly GameClient _client = new GameClient();

        public ServerRoomTests()
        {
            // Port 0 leaves the choice of port to the system; the tests read the chosen port from
            // _server.Port when building a token.
            _server = new GameServer(4, "127.0.0.1", 0, NetTestKit.ProtocolID, _key);
            _server.DebugLogger = new Foundation.RecordingLog();
            _server.EntityTable.LoadTypes(Manifest);
            _client.EntityTable.LoadTypes(Manifest);
        }

        public void Dispose()
        {
            _client.Disconnect();
            _server.Stop();
        }

        [Fact]
        public void JoinedClientReceivesTheSpawnedEntityAndItsUpdates()
        {
            CountingRoom room = _server.AddRoom<CountingRoom>(60);
            // The handler is attached before Start, so the first connection already lands in the
            // room.
            _server.OnClientConnected += client => room.AddClient(client);
            room.Start();
            _server.Start();

            bool joined = false;
            var spawned = new List<INetworkedEntity>();
            _client.OnJoinedRoom += (state, reader) => joined = true;
            _client.OnEntitySpawned += entity => spawned.Add(entity);
            _client.Connect(NetTestKit.Token(_key, _server.Port, 3));

            Assert.True(NetTestKit.PumpUntil(_client, () => joined && spawned.Count == 1));
            var copy = Assert.IsType<RoomTestEntity>(spawned[0]);
            Assert.Equal("Counter", copy.Name);
            // The client's copy must carry the NetworkID that the server assigned.
            Assert.Equal(room.Counter.NetworkID, copy.NetworkID);
            Assert.True(room.Ticks > 0);

            // Later snapshots carry the values of later ticks.
            int first = copy.Value;
            Assert.True(NetTestKit.PumpUntil(_client, () => copy.Value > first + 5));
            // Repeated snapshots must update the one copy and never add further entities.
            Assert.Single(_client.NetworkedEntities);
        }

        [Fact]
        public void AClientRemovedBeforeItsJoinIsHandledStaysOutOfTheRoom()
        {
            CountingRoom room = _server.AddRoom<CountingRoom>(60);
            bool left = false;
            _server.OnClientConnected += client =>
            {
                room.AddClient(client);
                // AddClient and RemoveClient run back to back before room.Start, so the room has
                // not ticked when left becomes true.
                room.RemoveClient(client);
                left = true;
            };
            _server.Start();
            _client.Connect(NetTestKit.Token(_key, _server.Port, 5));
            Assert.True(NetTestKit.PumpUntil(_client, () => left));

            // The room starts only now, so it handles the leave and the join together.
            room.Start();

            Assert.True(NetTestKit.PumpUntil(_client, () => room.Ticks > 3));
            // Several ticks have passed, so the pending join must not have put the client back
            // after its removal.
            Assert.Empty(room.Clients);
        }

        [Fact]
        public void RoomMessageListenerGetsClientMessagesAfterTheAck()
        {
            CountingRoom room = _server.AddRoom<CountingRoom>(60);
            _server.OnClientConnected += client => room.AddClient(client);
            string received = null;
            // Registered before Start, so it is in place for the first message of type 120; it
            // reads the one string the client writes.
            room.AddMessageListener(120, (sender, reader) => received = reader.ReadString());
            room.Start();
            _server.Start();

            bool joined = false;
            _client.OnJoinedRoom += (state, reader) => joined = true;
            _client.Connect(NetTestKit.Token(_key, _server.Port, 4));
            // Sending waits for the join, so the client is in the room when its message arrives.
            Assert.True(NetTestKit.PumpUntil(_client, () => joined));

            DataWriter message = _client.BeginMessage(120);
            message.WriteString("in room");
            _client.EndMessage(message, Neon.Core.QoSChannel.ReliableOrdered);

            Assert.True(NetTestKit.PumpUntil(_client, () => received != null));
            Assert.Equal("in room", received);
        }
    }
}
