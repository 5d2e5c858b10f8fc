/*
 * Implements IServerRoom for match tests with no ticking of its own; the harness ticks the game
 * instead. It keeps the clients, the spawned entities, the message listeners and a log of sent
 * message types. BeginMessage takes a writer from the real server and remembers its type. Every
 * EndMessage overload only flushes the writer, logs that type and disposes the writer, ignoring
 * targets and channels, so nothing reaches a client. Spawn hands out increasing network IDs
 * starting at 1, and Despawn resets an entity's ID to 0, the value that marks it as outside the
 * room.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Snapshot;
using SYBEVAN.Logging;

namespace Game.Tests.NorviRio
{
    /// <summary>
    /// The room a match test runs in: the game's IServerRoom without a work thread, so a test
    /// ticks the match itself. Spawns get network IDs, messages are taken from a real GameServer's
    /// writers and recorded by type, client messages are handed to the listeners.
    /// </summary>
    internal sealed class MatchRoom : IServerRoom
    {
        private readonly List<IServerClient> _clients = new List<IServerClient>();
        private readonly List<INetworkedEntity> _entities = new List<INetworkedEntity>();
        private readonly Dictionary<ushort, List<ServerMessageHandler>> _listeners = new Dictionary<ushort, List<ServerMessageHandler>>();
        /// <summary>
        /// Holds each writer between BeginMessage and EndMessage, keyed to its message type; an
        /// entry lasts only until Record removes it.
        /// </summary>
        private readonly Dictionary<DataWriter, ushort> _openMessages = new Dictionary<DataWriter, ushort>();
        private readonly List<ushort> _sent = new List<ushort>();
        /// <summary>
        /// 0 marks an unspawned entity, so IDs start at 1 and only grow; an entity that is
        /// despawned and spawned again gets a new ID.
        /// </summary>
        private uint _nextEntityID = 1;

        public MatchRoom(IGameServer server)
        {
            Init(server, 30);
        }

        public int Tickrate { get; set; }
        public int SnapshotRate { get; set; }
        public IGameServer Server { get; private set; }
        /// <summary>
        /// A read-only view over the live list, so later joins and leaves show through it.
        /// </summary>
        public ReadOnlyCollection<IServerClient> Clients { get { return _clients.AsReadOnly(); } }
        public bool IsPaused { get; set; }
        public ISBMLog DebugLogger { get; set; }
        public double RoomTime { get; set; }
        public Neon.Debug.IDebugDrawer DebugDrawer { get { return null; } }

        /// <summary>
        /// The types of the messages sent so far, in order.
        /// </summary>
        public List<ushort> Sent { get { return _sent; } }

        public int SentCount(ushort messageType)
        {
            // Counts every logged occurrence, so two kill messages and one pickup message give 2
            // for the kill type.
            return _sent.FindAll(t => t == messageType).Count;
        }

        /// <summary>
        /// Recognises only the leading slash; InvokeCommand and the command listener methods do
        /// nothing here.
        /// </summary>
        public bool IsCommand(string input) { return input != null && input.StartsWith("/"); }
        public void InvokeCommand(string input) { }
        public void AddCommandListener(string commandName, ServerRoomCommandHandler handler) { }
        public void RemoveCommandListener(string commandName, ServerRoomCommandHandler handler) { }

        public void AddMessageListener(ushort messageType, ServerMessageHandler handler)
        {
            if (!_listeners.TryGetValue(messageType, out List<ServerMessageHandler> list))
            {
                list = new List<ServerMessageHandler>();
                _listeners[messageType] = list;
            }
            list.Add(handler);
        }

        public void RemoveMessageListener(ushort messageType, ServerMessageHandler handler)
        {
            if (_listeners.TryGetValue(messageType, out List<ServerMessageHandler> list)) { list.Remove(handler); }
        }

        public DataWriter BeginMessage(ushort messageType)
        {
            DataWriter writer = Server.BeginMessage(messageType);
            _openMessages[writer] = messageType;
            return writer;
        }

        public void EndMessage(DataWriter writer, QoSChannel channel) { Record(writer); }
        public void EndMessage(IServerClient target, DataWriter writer, QoSChannel channel) { Record(writer); }
        public void EndMessage(List<IServerClient> targets, DataWriter writer, QoSChannel channel) { Record(writer); }

        /// <summary>
        /// The flush comes before Dispose. A writer that did not come from this room's BeginMessage
        /// has no entry, and the dictionary indexer then throws KeyNotFoundException.
        /// </summary>
        private void Record(DataWriter writer)
        {
            writer.Flush();
            _sent.Add(_openMessages[writer]);
            _openMessages.Remove(writer);
            writer.Dispose();
        }

        public void Init(IGameServer server, int tickrate, string outputFile = null)
        {
            Server = server;
            Tickrate = tickrate;
            // The snapshot rate is fixed at 15 whatever is passed; the constructor calls Init with
            // a tick rate of 30.
            SnapshotRate = 15;
        }

        public void Start() { }
        public void Shutdown() { }

        /// <summary>
        /// Hands a client message (its payload, without the type) to the listeners of its type.
        /// </summary>
        public void HandleMessage(IServerClient sender, ushort messageType, DataReader reader)
        {
            if (!_listeners.TryGetValue(messageType, out List<ServerMessageHandler> list)) { return; }
            // Iterates over a copy, so a handler may add or remove listeners of this type without
            // breaking the loop. Every handler is given the same reader.
            foreach (ServerMessageHandler handler in list.ToArray())
            {
                handler(sender, reader);
            }
        }

        public void AddClient(IServerClient client)
        {
            // RemoveClient sets Room back to null, which turns a later MatchClient.Disconnect into
            // a no-op.
            client.Room = this;
            _clients.Add(client);
        }

        public void RemoveClient(IServerClient client)
        {
            client.Room = null;
            _clients.Remove(client);
        }

        public IServerClient FindClient(uint clientID)
        {
            return _clients.Find(c => c.ClientID == clientID);
        }

        public void Spawn(INetworkedEntity entity)
        {
            // An entity that already has an ID is left alone, so a second Spawn neither lists it
            // again nor calls OnSpawn again.
            if (entity.NetworkID.Value != 0) { return; }
            entity.NetworkID = new NetworkEntityID(_nextEntityID++);
            _entities.Add(entity);
            entity.OnSpawn();
        }

        public void Despawn(INetworkedEntity entity)
        {
            // Entities that are unspawned or not listed by this room are ignored, so OnDespawn
            // runs at most once per spawn.
            if (entity.NetworkID.Value == 0 || !_entities.Remove(entity)) { return; }
            entity.NetworkID = new NetworkEntityID(0u);
            entity.OnDespawn();
        }

        public INetworkedEntity FindByNetworkID(NetworkEntityID entityID)
        {
            // A linear search over the spawned entities; a despawned entity is no longer listed,
            // so its old ID finds null.
            return _entities.Find(e => e.NetworkID == entityID);
        }

        /// <summary>
        /// No snapshot history is kept: RewindState returns null and RestoreState does nothing.
        /// </summary>
        public WorldSnapshot RewindState(int ticksRewind) { return null; }
        public void RestoreState(WorldSnapshot snapshot) { }
        public void DrawDebugOverlay() { }
    }
}
