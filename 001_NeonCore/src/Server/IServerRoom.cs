/*
 * Describes one room: its tick settings, its client list, its networked entities and a message and
 * command dispatch of its own. It also covers Init and Start, and RewindState and RestoreState for
 * moving the world back and forward by whole snapshots.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Neon.Core.Entities;
using Neon.Core.IO;
using Neon.Core.Snapshot;
using SYBEVAN.Logging;

namespace Neon.Core.Server
{
    /// <summary>
    /// A room of the game server: its own tick thread, clients and networked entities.
    /// </summary>
    public interface IServerRoom
    {
        /// <summary>
        /// Tickrate and SnapshotRate are separate settings, so a room can tick more often than it
        /// produces snapshots.
        /// </summary>
        int Tickrate { get; set; }

        int SnapshotRate { get; set; }

        IGameServer Server { get; }

        ReadOnlyCollection<IServerClient> Clients { get; }

        bool IsPaused { get; set; }

        ISBMLog DebugLogger { get; set; }

        double RoomTime { get; set; }

        Neon.Debug.IDebugDrawer DebugDrawer { get; }

        /// <summary>
        /// IsCommand tests a raw input line, and InvokeCommand runs it.
        /// </summary>
        bool IsCommand(string input);

        void InvokeCommand(string input);

        /// <summary>
        /// A command handler receives only the arguments after the command name.
        /// </summary>
        void AddCommandListener(string commandName, ServerRoomCommandHandler handler);

        void RemoveCommandListener(string commandName, ServerRoomCommandHandler handler);

        void AddMessageListener(ushort messageType, ServerMessageHandler handler);

        void RemoveMessageListener(ushort messageType, ServerMessageHandler handler);

        DataWriter BeginMessage(ushort messageType);

        void EndMessage(DataWriter writer, QoSChannel channel);

        void EndMessage(IServerClient target, DataWriter writer, QoSChannel channel);

        void EndMessage(List<IServerClient> targets, DataWriter writer, QoSChannel channel);

        /// <summary>
        /// Init receives what AddRoom's parameterless construction cannot pass, namely the owning
        /// server, the tickrate and an optional output file.
        /// </summary>
        void Init(IGameServer server, int tickrate, string outputFile = null);

        void Start();

        void Shutdown();

        /// <summary>
        /// The reader arrives positioned after the message type, which is given separately.
        /// </summary>
        void HandleMessage(IServerClient sender, ushort messageType, DataReader reader);

        void AddClient(IServerClient client);

        void RemoveClient(IServerClient client);

        IServerClient FindClient(uint clientID);

        void Spawn(INetworkedEntity entity);

        void Despawn(INetworkedEntity entity);

        INetworkedEntity FindByNetworkID(NetworkEntityID entityID);

        /// <summary>
        /// RewindState takes a count of ticks back and returns the snapshot it used. RestoreState
        /// takes a snapshot, so the result can later be handed back to restore.
        /// </summary>
        WorldSnapshot RewindState(int ticksRewind);

        void RestoreState(WorldSnapshot snapshot);

        void DrawDebugOverlay();
    }
}
