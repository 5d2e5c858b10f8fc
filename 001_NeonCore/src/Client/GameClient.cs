/*
 * Keeps a client's copy of a server's room in step over a NetcodeIO.NET transport with a
 * ReliableNetcode endpoint on top. Transport state changes and packets are queued under one lock
 * on the transport's thread; PumpMessageQueue drains the states first, then feeds packets to the
 * endpoint, directly or through the EndpointSimulator, which calls back ReceiveMessage. There,
 * approval, room joins, snapshots and pings are handled, and other types go to registered
 * listeners. Snapshots spawn, despawn and update entities, and their sequence is sent back as the
 * acknowledgement at the head of every outgoing message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Snapshot;
using Neon.Core.Utils;
using Neon.Debug;
using NetcodeIO.NET;
using ReliableNetcode;
using SYBEVAN.Logging;

namespace Neon.Core.Client
{
    /// <summary>
    /// The client end of GameServer. Network traffic arrives on the transport's thread and waits
    /// until PumpMessageQueue, which handles it, raises every event and applies snapshots on the
    /// caller's thread.
    /// </summary>
    public sealed class GameClient : IGameClient
    {
        /// <summary>
        /// How many received snapshots are kept for the server's delta snapshots to name as their
        /// base; a base older than this is no longer found.
        /// </summary>
        private const int SNAPSHOT_BUFFER_SIZE = 64;

        private NetcodeIO.NET.Client _client;
        private ReliableEndpoint _endpoint;
        private EndpointSimulator _simulator;
        private EntityTable _entityTable;
        /// <summary>
        /// Several handlers may share one message type; each gets the payload from the same start.
        /// </summary>
        private ListTable<ushort, GameClientMessageHandler> _messageListeners;
        private ExposableList<INetworkedEntity> _entities;
        /// <summary>
        /// The last state handed to each entity, passed as the previous state to
        /// OnPreSnapshotReceived; cleared on despawn and ClearWorld.
        /// </summary>
        private Dictionary<NetworkEntityID, ISerializable> _lastStates;
        private SnapshotBuffer _snapshots;
        /// <summary>
        /// Written into every outgoing message by BeginMessage; 0 until a snapshot is applied.
        /// </summary>
        private SequenceNumber _lastReceivedSnapshot;
        /// <summary>
        /// False until the first applied snapshot, so the first one is taken whatever its sequence
        /// and UpdateNetworkTime has a reference point.
        /// </summary>
        private bool _hasSnapshot;
        private double _lastSnapshotTimestamp;
        /// <summary>
        /// Seconds on _clock when the newest snapshot was applied, the start of UpdateNetworkTime's
        /// extrapolation.
        /// </summary>
        private double _lastSnapshotReceiveTime;
        private Stopwatch _clock;
        private ISBMLog _logger;
        private NetworkMonitor _monitorIn;
        private NetworkMonitor _monitorOut;
        private bool _monitorTraffic;
        /// <summary>
        /// Kept so ResumeClient can reconnect with the same token.
        /// </summary>
        private byte[] _connectToken;
        private bool _suspended;
        /// <summary>
        /// Set by ResumeClient so approval raises OnReconnected instead of OnConnected.
        /// </summary>
        private bool _reconnecting;

        /// <summary>
        /// Transport events, queued on the transport's thread for PumpMessageQueue.
        /// </summary>
        private Queue<ClientState> _stateQueue = new Queue<ClientState>();
        /// <summary>
        /// Guarded by the _stateQueue lock, like the state queue.
        /// </summary>
        private Queue<byte[]> _payloadQueue = new Queue<byte[]>();

        public event Action OnConnected;
        public event Action<ConnectionStatus, string> OnConnectionFailed;
        public event Action<ConnectionStatus, string> OnDisconnected;
        public event Action OnReconnecting;
        public event Action OnReconnected;
        /// <summary>
        /// The reader state points at the room's own fields, after the full snapshot.
        /// </summary>
        public event Action<DataReader.ReaderState, DataReader> OnJoinedRoom;
        public event Action OnLeftRoom;
        public event Action<INetworkedEntity> OnEntitySpawned;
        public event Action<INetworkedEntity> OnPostEntitySpawned;
        public event Action<INetworkedEntity> OnEntityDespawned;
        /// <summary>
        /// The entity, its previous state (null the first time) and the state about to be set.
        /// </summary>
        public event Action<INetworkedEntity, ISerializable, ISerializable> OnPreSnapshotReceived;
        public event Action<INetworkedEntity> OnEntitySnapshotReceived;

        public GameClient(bool monitorTraffic)
        {
            _entityTable = new EntityTable();
            _simulator = new EndpointSimulator();
            _messageListeners = new ListTable<ushort, GameClientMessageHandler>();
            _entities = new ExposableList<INetworkedEntity>();
            _lastStates = new Dictionary<NetworkEntityID, ISerializable>();
            _snapshots = new SnapshotBuffer(SNAPSHOT_BUFFER_SIZE);
            _clock = Stopwatch.StartNew();
            _logger = new ConsoleLogger();
            _monitorIn = new NetworkMonitor("Client [Received]");
            _monitorOut = new NetworkMonitor("Client [Sent]");
            ProcessSnapshots = true;
            Status = ConnectionStatus.Disconnected;
            // Goes through the setter, which starts both monitors only because _monitorTraffic is
            // still false here.
            MonitorTraffic = monitorTraffic;
        }

        public GameClient() : this(false)
        {
        }

        public ConnectionStatus Status { get; private set; }

        /// <summary>
        /// The ID the server gave this client when approving it.
        /// </summary>
        public uint ClientID { get; private set; }

        public EntityTable EntityTable { get { return _entityTable; } }

        /// <summary>
        /// Simulates latency and loss on received packets while Enabled.
        /// </summary>
        public EndpointSimulator Simulator { get { return _simulator; } }

        public ReadOnlyCollection<INetworkedEntity> NetworkedEntities { get { return _entities.ReadOnlyList; } }

        /// <summary>
        /// Overwritten on each room join and by UpdateNetworkTime.
        /// </summary>
        public double NetworkTime { get; set; }

        public float RTT { get; private set; }

        /// <summary>
        /// While false, snapshots from the server are dropped unread and not acknowledged.
        /// </summary>
        public bool ProcessSnapshots { get; set; }

        /// <summary>
        /// Logs each applied snapshot's sequence and size.
        /// </summary>
        public bool LogSnapshots { get; set; }

        public bool InRoom { get; private set; }

        public ISBMLog DebugLogger
        {
            get { return _logger; }
            set
            {
                // Keeps _logger non-null, as LogSnapshots writes to it unchecked.
                if (value == null) { throw new ArgumentNullException("value"); }
                _logger = value;
            }
        }

        public bool MonitorTraffic
        {
            get { return _monitorTraffic; }
            set
            {
                // Monitors are started or stopped only on a real change, so setting the same value
                // twice does nothing.
                if (value && !_monitorTraffic)
                {
                    _monitorIn.Start();
                    _monitorOut.Start();
                }
                else if (!value && _monitorTraffic)
                {
                    _monitorIn.Stop();
                    _monitorOut.Stop();
                }
                _monitorTraffic = value;
            }
        }

        public NetworkMonitor MonitorIn { get { return _monitorIn; } }

        public NetworkMonitor MonitorOut { get { return _monitorOut; } }

        #region Connection
        /// <summary>
        /// Connects with a connect token from the server's TokenFactory. Connected is reached, and
        /// OnConnected raised, once the server approves the client.
        /// </summary>
        public void Connect(byte[] connectToken)
        {
            if (connectToken == null) { throw new ArgumentNullException("connectToken"); }
            // Any failure status or Disconnected allows a new attempt.
            if (Status == ConnectionStatus.Connecting || Status == ConnectionStatus.Connected)
            {
                throw new InvalidOperationException("Client is already " + Status);
            }

            _connectToken = connectToken;
            // A fresh connect ends any pending reconnect, so approval raises OnConnected.
            _reconnecting = false;
            StartTransport();
        }

        public void Disconnect()
        {
            // Without a transport nothing happens and no event is raised.
            if (_client == null) { return; }

            bool wasConnected = Status == ConnectionStatus.Connected;
            // The transport stops before the world is cleared, so no packet is handled in between;
            // OnLeftRoom then comes before OnDisconnected.
            StopTransport();
            ClearWorld(InRoom);
            Status = ConnectionStatus.Disconnected;
            // OnDisconnected is raised only for a client the server had approved, not for one
            // still connecting.
            if (wasConnected)
                OnDisconnected?.Invoke(ConnectionStatus.Disconnected, "Client disconnected");
        }

        /// <summary>
        /// Stops handling traffic (the application is paused or the network changed). Packets
        /// that arrive meanwhile wait for ResumeClient.
        /// </summary>
        public void SuspendClient()
        {
            _suspended = true;
        }

        /// <summary>
        /// Handles traffic again. A connection lost while suspended is made again with the same
        /// token, raising OnReconnecting and, once approved, OnReconnected.
        /// </summary>
        public void ResumeClient()
        {
            if (!_suspended) { return; }
            _suspended = false;

            // PumpMessageQueue does nothing while suspended, so a loss during suspension leaves
            // Status at Connected with the failure still queued. The queues are cleared so that
            // stale failure never raises OnDisconnected, and the client reconnects instead.
            if (Status == ConnectionStatus.Connected && (_client == null || _client.State != ClientState.Connected))
            {
                lock (_stateQueue)
                {
                    _stateQueue.Clear();
                    _payloadQueue.Clear();
                }
                StopTransport();
                ClearWorld(InRoom);
                _reconnecting = true;
                OnReconnecting?.Invoke();
                StartTransport();
            }
        }

        private void StartTransport()
        {
            // A new endpoint each time, so no sequence or reliability state carries over from an
            // earlier connection.
            _endpoint = new ReliableEndpoint();
            _endpoint.TransmitCallback = TransmitPacket;
            _endpoint.ReceiveCallback = ReceiveMessage;

            _client = new NetcodeIO.NET.Client();
            _client.OnStateChanged += TransportStateChanged;
            _client.OnMessageReceived += TransportMessageReceived;

            // Set before Connect so a state change queued right away is judged against Connecting.
            Status = ConnectionStatus.Connecting;
            _client.Connect(_connectToken);
        }

        private void StopTransport()
        {
            // _client is nulled first so TransmitPacket and PumpMessageQueue stop using it;
            // handlers are removed before Disconnect so its own state changes are not queued.
            NetcodeIO.NET.Client client = _client;
            _client = null;
            if (client != null)
            {
                client.OnStateChanged -= TransportStateChanged;
                client.OnMessageReceived -= TransportMessageReceived;
                client.Disconnect();
            }
            // Anything queued by the old transport is dropped so the next connection does not see
            // it.
            lock (_stateQueue)
            {
                _stateQueue.Clear();
                _payloadQueue.Clear();
            }
        }

        private void TransportStateChanged(ClientState state)
        {
            // Runs on the transport's thread; only queues, never touches client state.
            lock (_stateQueue)
                _stateQueue.Enqueue(state);
        }

        private void TransportMessageReceived(byte[] payload, int payloadSize)
        {
            lock (_stateQueue)
                _payloadQueue.Enqueue(payload);
        }

        private void HandleTransportState(ClientState state)
        {
            // Only Disconnected and the states ordered below it in ClientState are handled; higher
            // ones return here, since Status becomes Connected only when ClientApproved arrives.
            if (state >= ClientState.Disconnected && state != ClientState.Disconnected) { return; }

            ConnectionStatus status;
            string message;
            switch (state)
            {
                case ClientState.ConnectionDenied: status = ConnectionStatus.ConnectionDenied; message = "Connection denied"; break;
                case ClientState.InvalidConnectToken: status = ConnectionStatus.InvalidConnectToken; message = "Invalid connect token"; break;
                case ClientState.ConnectTokenExpired: status = ConnectionStatus.ConnectTokenExpired; message = "Connect token expired"; break;
                case ClientState.ConnectionRequestTimedOut:
                case ClientState.ConnectionTimedOut: status = ConnectionStatus.ConnectionTimedOut; message = "Connection timed out"; break;
                // Reached by Disconnected and by any other handled state not named above.
                default:
                    // Closed by the server: before approval this is a denial.
                    status = Status == ConnectionStatus.Connecting ? ConnectionStatus.ConnectionDenied : ConnectionStatus.Disconnected;
                    message = Status == ConnectionStatus.Connecting ? "Server denied connection" : "Disconnected by server";
                    break;
            }

            // Read before Status changes; it picks OnDisconnected for an approved client and
            // OnConnectionFailed otherwise.
            bool wasConnected = Status == ConnectionStatus.Connected;
            StopTransport();
            ClearWorld(InRoom);
            Status = status;

            if (wasConnected)
                OnDisconnected?.Invoke(status, message);
            else
                OnConnectionFailed?.Invoke(status, message);
        }
        #endregion

        #region Messages
        public void AddMessageListener(ushort messageType, GameClientMessageHandler handler)
        {
            _messageListeners.AddValue(messageType, handler);
        }

        public void RemoveMessageListener(ushort messageType, GameClientMessageHandler handler)
        {
            _messageListeners.RemoveValue(messageType, handler);
        }

        /// <summary>
        /// Starts a message to the server: its type, then the newest snapshot received, which the
        /// server takes as the acknowledgement.
        /// </summary>
        public DataWriter BeginMessage(ushort messageType)
        {
            DataWriter message = DataWriter.Get();
            message.Reset();
            message.WriteUInt16(messageType);
            // Truncated to 16 bits; 0 when no snapshot has been applied since the last ClearWorld.
            message.WriteUInt16((ushort)_lastReceivedSnapshot);
            return message;
        }

        /// <summary>
        /// Sends the message and hands the writer back; it must not be used afterwards.
        /// </summary>
        public void EndMessage(DataWriter writer, QoSChannel channel)
        {
            writer.Flush();
            ByteBuffer buffer = writer.BaseWriter.InternalBuffer;
            // Records the 16-bit value in bytes 2 and 3, low byte first; buffers shorter than 4
            // bytes are not recorded.
            if (_monitorTraffic && buffer.Length >= 4)
                _monitorOut.CaptureMessage((ushort)(buffer.InternalBuffer[2] | (buffer.InternalBuffer[3] << 8)), buffer.Length);

            // With no endpoint or while Disconnected the message is dropped, though the writer is
            // still handed back. The channel passes by its byte value, so QoSChannel values must
            // match QosType's.
            if (_endpoint != null && Status != ConnectionStatus.Disconnected)
                _endpoint.SendMessage(buffer.InternalBuffer, buffer.Length, (QosType)(byte)channel);
            writer.Dispose();
        }

        /// <summary>
        /// Handles everything received since the last call, then resends unacknowledged
        /// messages. Call once a frame.
        /// </summary>
        public void PumpMessageQueue()
        {
            if (_suspended) { return; }

            if (_monitorTraffic)
            {
                _monitorIn.BeginFrame();
                _monitorOut.BeginFrame();
            }

            // States come first: a failure stops the transport, which clears the payload queue, so
            // packets from a dead connection are never handled.
            while (true)
            {
                ClientState state;
                lock (_stateQueue)
                {
                    if (_stateQueue.Count == 0) { break; }
                    state = _stateQueue.Dequeue();
                }
                // Called outside the lock, as HandleTransportState takes it again through
                // StopTransport.
                HandleTransportState(state);
            }

            ReliableEndpoint endpoint = _endpoint;
            // A failure handled above can leave no transport.
            if (endpoint == null || _client == null) { return; }

            while (true)
            {
                byte[] payload;
                lock (_stateQueue)
                {
                    if (_payloadQueue.Count == 0) { break; }
                    payload = _payloadQueue.Dequeue();
                }

                if (_simulator.Enabled)
                    _simulator.EnqueueMessage(endpoint, payload, payload.Length);
                else
                    endpoint.ReceivePacket(payload, payload.Length);
                // A handler may have stopped or replaced the transport while this packet was
                // handled; the old endpoint is then left alone.
                if (_endpoint != endpoint) { return; }
            }

            // Pumped every frame even while disabled, so packets queued before disabling still
            // arrive.
            _simulator.PumpMessageQueue();
            if (_endpoint == endpoint)
                endpoint.Update();
        }

        /// <summary>
        /// The endpoint's transmit callback; drops packets once the transport is stopped.
        /// </summary>
        private void TransmitPacket(byte[] payload, int size)
        {
            NetcodeIO.NET.Client client = _client;
            if (client != null)
                client.Send(payload, size);
        }

        /// <summary>
        /// The endpoint's receive callback, so it and every event it raises run on the thread that
        /// called PumpMessageQueue.
        /// </summary>
        private void ReceiveMessage(byte[] payload, int size)
        {
            using (DataReader reader = DataReader.Get(payload, size))
            {
                ushort messageType = reader.ReadUInt16();
                if (_monitorTraffic)
                    _monitorIn.CaptureMessage(messageType, size);

                switch (messageType)
                {
                    case (ushort)MessageTypes.ClientApproved:
                        HandleApproved(reader);
                        break;
                    case (ushort)MessageTypes.ClientJoinedRoom:
                        HandleJoinedRoom(reader);
                        break;
                    case (ushort)MessageTypes.ClientLeftRoom:
                        ClearWorld(true);
                        break;
                    case (ushort)MessageTypes.Snapshot:
                        HandleSnapshot(reader, size);
                        break;
                    case (ushort)MessageTypes.Ping:
                        HandlePing(reader);
                        break;
                    case (ushort)MessageTypes.PingResponse:
                        // The server echoes the send time this client wrote; seconds times 1000
                        // give milliseconds, so a send at 100.000 s answered at 100.050 s gives
                        // 50.
                        RTT = (float)((DateTimeEx.GetTotalSeconds(DateTime.UtcNow) - reader.ReadDouble()) * 1000.0);
                        break;
                    default:
                        // Every listener reads the payload from its start.
                        DataReader.ReaderState start = reader.GetState();
                        List<GameClientMessageHandler> listeners = _messageListeners.GetList(messageType);
                        for (int i = 0; i < listeners.Count; i++)
                        {
                            listeners[i](reader);
                            // Restored after each listener so the next one reads from the same
                            // position.
                            reader.SetState(start);
                        }
                        break;
                }
            }
        }

        private void HandleApproved(DataReader reader)
        {
            // Status is set before the event, so handlers may send at once.
            ClientID = reader.ReadUInt32();
            Status = ConnectionStatus.Connected;
            if (_reconnecting)
            {
                _reconnecting = false;
                OnReconnected?.Invoke();
            }
            else
            {
                OnConnected?.Invoke();
            }
        }

        /// <summary>
        /// The server's clock comes once a second; it goes back with our own clock, and the
        /// answer to that gives the round trip time.
        /// </summary>
        private void HandlePing(DataReader reader)
        {
            double serverTime = reader.ReadDouble();
            DataWriter answer = BeginMessage((ushort)MessageTypes.Ping);
            answer.WriteDouble(serverTime);
            answer.WriteDouble(DateTimeEx.GetTotalSeconds(DateTime.UtcNow));
            // Unreliable: a lost ping is simply not answered.
            EndMessage(answer, QoSChannel.Unreliable);
        }
        #endregion

        #region Snapshots
        /// <summary>
        /// The join message holds the room time, the room's full snapshot and then the room's own
        /// fields. OnJoinedRoom gets the reader at those fields before the snapshot's entities
        /// spawn, so handlers can set up the game first.
        /// </summary>
        private void HandleJoinedRoom(DataReader reader)
        {
            // False: a join while already in a room despawns the old entities without raising
            // OnLeftRoom.
            ClearWorld(false);

            float roomTime = reader.ReadSingle();
            // No base: the join carries a full snapshot.
            WorldSnapshot snapshot = WorldSnapshot.Deserialize(reader, null, _entityTable);
            NetworkTime = roomTime;
            // Set before OnJoinedRoom so handlers see the client in the room.
            InRoom = true;

            DataReader.ReaderState roomFields = reader.GetState();
            OnJoinedRoom?.Invoke(roomFields, reader);

            ApplySnapshot(snapshot);
            // Acknowledged right away so the server can write later snapshots against this one.
            AcknowledgeSnapshot();
        }

        /// <summary>
        /// A snapshot names the earlier snapshot it was written against, if any; one whose base is
        /// no longer held, or older than the newest applied, is dropped.
        /// </summary>
        private void HandleSnapshot(DataReader reader, int size)
        {
            // Snapshots before a join or after leaving are dropped the same way, without
            // acknowledgement.
            if (!ProcessSnapshots || !InRoom) { return; }

            WorldSnapshot baseSnapshot = null;
            if (reader.ReadBool())
            {
                baseSnapshot = _snapshots.FindBySequence((SequenceNumber)reader.ReadUInt16());
                // A base not in the buffer leaves nothing to decode against, so the snapshot is
                // dropped unacknowledged.
                if (baseSnapshot == null) { return; }
            }

            WorldSnapshot snapshot = WorldSnapshot.Deserialize(reader, baseSnapshot, _entityTable);
            // Repeats and older ones are dropped: with 10 applied, 10 or 9 is ignored and 11 is
            // applied.
            if (_hasSnapshot && !(snapshot.Sequence > _lastReceivedSnapshot)) { return; }

            if (LogSnapshots)
                _logger.Log("Snapshot {0} ({1} bytes, base {2}, {3} entities, {4} states)", (ushort)snapshot.Sequence, size,
                    baseSnapshot != null ? ((ushort)baseSnapshot.Sequence).ToString() : "none", snapshot.EntityList.Count, snapshot.States.Count);

            ApplySnapshot(snapshot);
            AcknowledgeSnapshot();
        }

        private void AcknowledgeSnapshot()
        {
            DataWriter ack = BeginMessage((ushort)MessageTypes.SnapshotAck);
            EndMessage(ack, QoSChannel.Unreliable);
        }

        /// <summary>
        /// Makes the local entities match the snapshot: despawns those it no longer lists, spawns
        /// the new ones from the entity table, then hands each state to its entity.
        /// </summary>
        private void ApplySnapshot(WorldSnapshot snapshot)
        {
            // Stored first so later snapshots can name it as their base.
            _snapshots.AddSnapshot(snapshot);
            _lastReceivedSnapshot = snapshot.Sequence;
            _hasSnapshot = true;
            _lastSnapshotTimestamp = snapshot.Timestamp;
            _lastSnapshotReceiveTime = _clock.Elapsed.TotalSeconds;

            // Backwards so RemoveAt does not skip the next entity; each is removed before
            // DespawnEntity, so despawn handlers no longer find it.
            for (int i = _entities._list.Count - 1; i >= 0; i--)
            {
                INetworkedEntity entity = _entities[i];
                if (!snapshot.FindInfoByNetworkID(entity.NetworkID).HasValue)
                {
                    _entities.RemoveAt(i);
                    DespawnEntity(entity);
                }
            }

            List<INetworkedEntity> spawned = null;
            for (int i = 0; i < snapshot.EntityList.Count; i++)
            {
                WorldSnapshot.EntityInfo info = snapshot.EntityList[i];
                // An entity already present by network ID is kept as is, not spawned again.
                if (FindEntityByID(info.EntityID) != null) { continue; }

                INetworkedEntity entity = _entityTable.Instantiate(info.SpawnID);
                // The network ID is set before the entity is listed or any event sees it.
                entity.NetworkID = info.EntityID;
                _entities.Add(entity);
                // OnEntitySpawned comes before the entity's own OnSpawn.
                OnEntitySpawned?.Invoke(entity);
                entity.OnSpawn();
                if (spawned == null) { spawned = new List<INetworkedEntity>(); }
                spawned.Add(entity);
            }

            for (int i = 0; i < snapshot.States.Count; i++)
            {
                WorldSnapshot.EntityState entityState = snapshot.States[i];
                INetworkedEntity entity = FindEntityByID(entityState.EntityID);
                // States for entities not in the local list are skipped.
                if (entity == null) { continue; }

                ISerializable prevState;
                _lastStates.TryGetValue(entityState.EntityID, out prevState);
                OnPreSnapshotReceived?.Invoke(entity, prevState, entityState.State);
                // The snapshot's timestamp goes with the state.
                entity.SetState(entityState.State, snapshot.Timestamp);
                entity.LastReceivedSnapshot = snapshot.Sequence;
                _lastStates[entityState.EntityID] = entityState.State;
                OnEntitySnapshotReceived?.Invoke(entity);
            }

            // Raised only after every state is set, so new entities already hold their first
            // state.
            if (spawned != null)
            {
                for (int i = 0; i < spawned.Count; i++)
                    OnPostEntitySpawned?.Invoke(spawned[i]);
            }
        }

        private void DespawnEntity(INetworkedEntity entity)
        {
            // Forgetting the state means an entity later spawned with the same ID gets a null
            // previous state.
            _lastStates.Remove(entity.NetworkID);
            OnEntityDespawned?.Invoke(entity);

            // An entity with silent destruction handles its own end.
            if (entity.SilenceDestruction)
            {
                entity.OnSilentDespawn();
                return;
            }

            entity.OnDespawn();
            GameEntity gameEntity = entity as GameEntity;
            // Only a valid GameEntity is destroyed; other entity types end with OnDespawn.
            if (GameEntity.IsValid(gameEntity))
                gameEntity.Destroy();
        }

        /// <summary>
        /// Despawns every entity and forgets the room's snapshots; with leftRoom, raises
        /// OnLeftRoom.
        /// </summary>
        private void ClearWorld(bool leftRoom)
        {
            for (int i = _entities._list.Count - 1; i >= 0; i--)
            {
                INetworkedEntity entity = _entities[i];
                _entities.RemoveAt(i);
                DespawnEntity(entity);
            }
            _lastStates.Clear();
            // A new, empty buffer: no delta from the old room can find a base.
            _snapshots = new SnapshotBuffer(SNAPSHOT_BUFFER_SIZE);
            _hasSnapshot = false;
            // Outgoing messages acknowledge 0 again until the next snapshot.
            _lastReceivedSnapshot = (SequenceNumber)0;

            bool wasInRoom = InRoom;
            InRoom = false;
            // Raised only for a client that was in a room and only when asked.
            if (leftRoom && wasInRoom)
                OnLeftRoom?.Invoke();
        }

        public INetworkedEntity FindEntityByID(NetworkEntityID entityID)
        {
            // A linear search, made once for each state a snapshot applies.
            for (int i = 0; i < _entities._list.Count; i++)
            {
                if (_entities[i].NetworkID == entityID) { return _entities[i]; }
            }
            return null;
        }

        /// <summary>
        /// Sets NetworkTime to the room time of the newest snapshot, moved on by the time since it
        /// arrived and half the round trip.
        /// </summary>
        public void UpdateNetworkTime()
        {
            if (!_hasSnapshot) { return; }
            // RTT is in milliseconds, so times 0.0005 is half of it in seconds: timestamp 12.0,
            // arrived 0.25 s ago, RTT 80 gives 12.0 + 0.25 + 0.04 = 12.29.
            NetworkTime = _lastSnapshotTimestamp + (_clock.Elapsed.TotalSeconds - _lastSnapshotReceiveTime) + RTT * 0.0005;
        }
        #endregion
    }
}
