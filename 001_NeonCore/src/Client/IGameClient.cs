/*
 * Declares what the game engine and entities use of a client: connection and room events, entity
 * spawn and snapshot events, clock and round trip values, and the calls to connect, pump, suspend
 * and send messages.
 */
using System;
using System.Collections.ObjectModel;
using Neon.Core.Entities;
using Neon.Core.IO;

namespace Neon.Core.Client
{
    /// <summary>
    /// The client end of a GameServer connection, as the game engine and its entities see it.
    /// </summary>
    public interface IGameClient
    {
        event Action OnConnected;
        event Action<ConnectionStatus, string> OnConnectionFailed;
        event Action<ConnectionStatus, string> OnDisconnected;
        event Action OnReconnecting;
        event Action OnReconnected;
        /// <summary>
        /// The reader is positioned at the room's own fields, before the room's entities spawn.
        /// </summary>
        event Action<DataReader.ReaderState, DataReader> OnJoinedRoom;
        event Action OnLeftRoom;
        event Action<INetworkedEntity> OnEntitySpawned;
        event Action<INetworkedEntity> OnPostEntitySpawned;
        event Action<INetworkedEntity> OnEntityDespawned;
        /// <summary>
        /// The entity, its previous state, null at first, and the new state.
        /// </summary>
        event Action<INetworkedEntity, ISerializable, ISerializable> OnPreSnapshotReceived;
        event Action<INetworkedEntity> OnEntitySnapshotReceived;

        ConnectionStatus Status { get; }

        uint ClientID { get; }

        EntityTable EntityTable { get; }

        EndpointSimulator Simulator { get; }

        ReadOnlyCollection<INetworkedEntity> NetworkedEntities { get; }

        /// <summary>
        /// Estimated room time of the server, in seconds.
        /// </summary>
        double NetworkTime { get; set; }

        /// <summary>
        /// Round trip time to the server, in milliseconds.
        /// </summary>
        float RTT { get; }

        bool ProcessSnapshots { get; set; }

        bool LogSnapshots { get; set; }

        bool MonitorTraffic { get; set; }

        void Connect(byte[] connectToken);

        void Disconnect();

        /// <summary>
        /// Meant to be called once a frame; every event is raised from within it.
        /// </summary>
        void PumpMessageQueue();

        void UpdateNetworkTime();

        void SuspendClient();

        void ResumeClient();

        INetworkedEntity FindEntityByID(NetworkEntityID entityID);

        void AddMessageListener(ushort messageType, GameClientMessageHandler handler);

        void RemoveMessageListener(ushort messageType, GameClientMessageHandler handler);

        /// <summary>
        /// The writer must go to EndMessage, which sends it and hands it back.
        /// </summary>
        DataWriter BeginMessage(ushort messageType);

        void EndMessage(DataWriter writer, QoSChannel channel);
    }
}
