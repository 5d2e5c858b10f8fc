namespace Neon.Core.Server
{
    using Neon.Core;
    using Neon.Core.Entities;
    using Neon.Core.IO;
    using Neon.Core.Utils;
    using Neon.Debug;
    using NetcodeIO.NET;
    using SYBEVAN.Logging;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public sealed class GameServer : IGameServer
    {
        private EntityTable _entityTable;
        private ExposableList<IServerClient> _clients;
        private IServerClient[] _remoteClients;
        private EndpointSimulator _endpointSimulator;
        private ListTable<ushort, ServerMessageHandler> _messageListeners;
        private List<ServerClientApproval> _pendingApprovals;
        private ExposableList<IServerRoom> _rooms;
        private ISBMLog _logger;
        private bool _monitorTraffic;
        private NetworkMonitor _monitorIn;
        private NetworkMonitor _monitorOut;

        /// <summary>
        /// Called right before a client connects. This gives us a chance to approve the client.
        /// </summary>
        public event ServerApproveClient OnApproveClient;

        /// <summary>
        /// Called when a new client is connected.
        /// </summary>
        public event ServerClientConnected OnClientConnected;

        /// <summary>
        /// Called when a client disconnects.
        /// </summary>
        public event ServerClientDisconnected OnClientDisconnected;

        /// <summary>
        /// Called when the server's endpoint is ticked
        /// </summary>
        public event ServerEndpointTick OnEndpointTick;
        /// <summary>
        /// The port the server is bound to. Returns -1 if the server is uninitialized or is invalid
        /// </summary>
        public int Port
        {
            get
            {
                if (Server == null) { return -1; }
                return Server.Port;
            }
        }

        public ReadOnlyCollection<IServerClient> RemoteClients
        {
            get
            {
                if (_clients == null) { throw new NullReferenceException("Clients collection is null!"); }
                return this._clients.ReadOnlyList;
            }
        }

        /// <summary>
        /// A list of rooms the server has created.
        /// </summary>
        public ReadOnlyCollection<IServerRoom> Rooms
        {
            get
            {
                if (_rooms == null) { throw new NullReferenceException("Rooms collection is null!"); }
                return _rooms.ReadOnlyList;
            }
        }

        /// <summary>
        /// An endpoint simulator. Use this to simulate delays in endpoint messages
        /// </summary>
        public EndpointSimulator Simulator { get { return _endpointSimulator; } }

        /// <summary>
        /// A flag to dictate whether the network traffic should be monitored on the server.
        /// As it stands, this adds overhead to each message sent and received, so it should never really be enabled for release builds.
        /// </summary>
        public bool MonitorTraffic
        {
            get { return _monitorTraffic; }
            set
            {
                // The monitors are only started or stopped when the flag actually changes, so
                // setting the same value twice does nothing.
                if ((value) && (!_monitorTraffic))
                {
                    _monitorIn.Start();
                    _monitorOut.Start();
                }
                else if ((!value) && (_monitorTraffic))
                {
                    _monitorIn.Stop();
                    _monitorOut.Stop();
                }

                _monitorTraffic = value;
            }
        }

        /// <summary>
        /// An entity table. As things are removed and added, the table handles all the "heavy lifting".
        /// </summary>
        public EntityTable EntityTable { get { return _entityTable; } }

        public IDebugDrawer DebugDrawer { get; set; }
        public ISBMLog DebugLogger
        {
            get { return _logger; }
            set
            {
                if (value == null) { throw new ArgumentNullException("value"); }
                _logger = value;
            }
        }

        public bool EnableVerboseNetcodeLogs
        {
            // Only Debug counts as verbose; setting false switches Netcode logging fully off
            // rather than restoring any earlier level.
            get { return Server.LogLevel == NetcodeLogLevel.Debug; }
            set
            {
                Server.LogLevel = value ? NetcodeLogLevel.Debug : NetcodeLogLevel.None;
            }
        }

        /// <summary>
        /// The internal Netcode.io server used for connections
        /// </summary>
        public NetcodeIO.NET.Server Server { get; private set; }

        /// <summary>
        /// Creates a new instance of GameServer.
        /// </summary>
        /// <param name="maxConnections">Maximum number of connections to allow</param>
        /// <param name="publicIP">Public IP address clients can connect to</param>
        /// <param name="port">Port number clients can connect to</param>
        /// <param name="protocolID">Protocol ID for this Server</param>
        /// <param name="privateKey">Private key for this Server</param>
        public GameServer(int maxConnections, string publicIP, int port, ulong protocolID, byte[] privateKey)
        {
            if (privateKey == null) { throw new ArgumentNullException("privateKey"); }
            // Netcode.IO private keys are 32 bytes; other lengths are rejected before the internal
            // server is built.
            if (privateKey.Length != 32) { throw new ArgumentOutOfRangeException("privateKey"); }
            if (publicIP == null) { throw new ArgumentNullException("publicIP"); }

            _entityTable = new EntityTable();
            _monitorIn = new NetworkMonitor("Server [Received]");
            _monitorOut = new NetworkMonitor("Server [Sent]");

            _clients = new ExposableList<IServerClient>();
            // Indexed by the Netcode client slot, so the array has one entry per allowed
            // connection.
            _remoteClients = new IServerClient[maxConnections];

            Server = new NetcodeIO.NET.Server(maxConnections, publicIP, port, protocolID, privateKey);
            _rooms = new ExposableList<IServerRoom>();
            _endpointSimulator = new EndpointSimulator();
            _endpointSimulator.OnTick += EndpointTick;
            _messageListeners = new ListTable<ushort, ServerMessageHandler>();
            _pendingApprovals = new List<ServerClientApproval>();

            Server.OnClientConnected += ServerOnClientConnected;
            Server.OnClientDisconnected += ServerOnClientDisconnected;
            Server.OnClientMessageReceived += ServerOnMessageReceived;

            _logger = new ConsoleLogger();

            DefineMessageName((ushort)MessageTypes.SnapshotAck, "Snapshot Ack");
            DefineMessageName((ushort)MessageTypes.ClientApproved, "ClientApproved");
            DefineMessageName((ushort)MessageTypes.ClientJoinedRoom, "ClientJoinedRoom");
            DefineMessageName((ushort)MessageTypes.ClientLeftRoom, "ClientLeftRoom");
            DefineMessageName((ushort)MessageTypes.Ping, "Ping");
            DefineMessageName((ushort)MessageTypes.Snapshot, "Snapshot");
        }

        public void AddMessageListener(ushort messageType, ServerMessageHandler handler)
        {
            _messageListeners.AddValue(messageType, handler);
        }

        public void RemoveMessageListener(ushort messageType, ServerMessageHandler handler)
        {
            _messageListeners.RemoveValue(messageType, handler);
        }

        public void DefineMessageName(ushort messageType, string name)
        {
            _monitorIn.DefineName(messageType, name);
            _monitorOut.DefineName(messageType, name);
        }

        /// <summary>
        /// Adds a game room to the game server, and returns the newly created room.
        /// God only knows why you'd want to, but multiple server rooms are supported.
        /// Each room will consume as much CPU time as the cores on your processor will allow, so be careful.
        /// Each room MUST have a different filename.
        /// </summary>
        /// <typeparam name="T">The type of room to add</typeparam>
        /// <param name="tickrate">The tickrate for this room</param>
        /// <param name="logger">The logger to use (if not supplied, uses the server's current logger)</param>
        /// <param name="outputFile">A file to append game event output - usually something like "world_data/room_42_game_output.txt"</param>
        /// <returns>The new ServerGameRoom instance.</returns>
        public T AddRoom<T>(int tickrate, ISBMLog logger = null, string outputFile = null)
            where T : IServerRoom, new()
        {
            if (tickrate <= 0) { throw new ArgumentOutOfRangeException("tickrate"); }

            T newRoom = new T();
            // Rooms without their own logger share the server's current logger, not any later one.
            ISBMLog useLog = logger ?? _logger;
            newRoom.DebugLogger = useLog;
            // The room is added before Init so it already appears in Rooms while it initialises.
            _rooms.Add(newRoom);
            newRoom.Init(this, tickrate, outputFile);

            return newRoom;
        }

        /// <summary>
        /// Removes the specified room from the game server.
        /// In truth, you probably won't need to use this unless you really, REALLY need to dynamically add and remove game rooms
        /// </summary>
        /// <param name="room">The game room to remove</param>
        public void RemoveRoom(IServerRoom room)
        {
            if (room == null) { throw new ArgumentNullException("room"); }
            // A room belonging to another server is rejected, so its clients are left alone.
            if (room.Server != this) { throw new InvalidOperationException("Cannot remove room from server it doesn't belong to"); }

            // Clients are detached from the room before Shutdown, so the server resumes ticking
            // their endpoints in EndpointTick.
            // Under the clients' lock: a disconnect on the endpoint's thread checks and leaves the room under it too.
            lock (_clients)
            {
                for (int i = 0; i < room.Clients.Count; i++)
                    room.Clients[i].Room = null;
            }

            room.Shutdown();
            _rooms.Remove(room);
        }

        /// <summary>
        /// Dumps the first available debug overlay data to the available remote debug display.
        /// </summary>
        public void DrawDebugDisplay()
        {
            if (DebugDrawer == null) { return; }

            // Only the first room draws its overlay.
            if (_rooms._list.Count > 0)
                _rooms[0].DrawDebugOverlay();
        }

        /// <summary>
        /// Starts the server.
        /// </summary>
        public void Start()
        {
            if (Server == null) { throw new NullReferenceException("Internal server is null!"); }

            // The simulator is started before the Netcode server, so its tick handler is running
            // before clients can connect.
            _endpointSimulator.Start();
            Server.Start();
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Stop()
        {
            // The simulator stops before rooms and the Netcode server, so EndpointTick does not
            // run during shutdown.
            if (_endpointSimulator != null)
                _endpointSimulator.Stop();

            if (Server == null) { throw new NullReferenceException("Internal server is null!"); }

            if (_rooms._list.Count > 0)
            {
                for (int i = 0; i < _rooms._list.Count; i++)
                    _rooms[i].Shutdown();
            }

            Server.Stop();
            _monitorIn.Stop();
            _monitorOut.Stop();
        }

        /// <summary>
        /// Suspends all connections to the server.
        /// This can be useful if you find the server is getting too loaded with connections and don't want to drop them.
        /// </summary>
        public void Suspend()
        {
            Server.SuspendServer();
        }

        /// <summary>
        /// Resumes all connections to the server
        /// </summary>
        /// <returns>True if the resume operation occurred and messages began to accrue again, false otherwise</returns>
        public bool Resume()
        {
            return Server.ResumeServer();
        }

        /// <summary>
        /// Writers are tracked only while monitoring is on; a writer started with monitoring off is
        /// never counted even if monitoring is turned on before EndMessage.
        /// </summary>
        private Dictionary<DataWriter, ushort> _tempActiveWriters = new Dictionary<DataWriter, ushort>();

        public DataWriter BeginMessage(ushort messageType)
        {
            // The message type is always the first two bytes, matching the ReadUInt16 in
            // ProcessClientMessage.
            DataWriter message = DataWriter.Get();
            message.WriteUInt16(messageType);
            if (_monitorTraffic)
                _tempActiveWriters[message] = messageType;

            return message;
        }

        public void EndMessage(IServerClient target, DataWriter writer, QoSChannel channel)
        {
            // The writer is flushed before its buffer is read, so the length includes all data
            // written.
            writer.Flush();
            ByteBuffer buffer = writer.BaseWriter.InternalBuffer;

            if ((_monitorTraffic) && (_tempActiveWriters.ContainsKey(writer)))
            {
                try
                {
                    int overhead = GetOverhead(channel);
                    _monitorOut.CaptureMessage(_tempActiveWriters[writer], buffer.Length + overhead);
                    _tempActiveWriters.Remove(writer);
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e.Message + "\n" + e.StackTrace);
                    throw;
                }
            }

            target.SendPayload(buffer.InternalBuffer, buffer.Length, channel);
            // Disposing the writer after sending hands it back; it must not be used after
            // EndMessage.
            writer.Dispose();
        }

        public void EndMessage(List<IServerClient> targets, DataWriter writer, QoSChannel channel)
        {
            writer.Flush();
            ByteBuffer buffer = writer.BaseWriter.InternalBuffer;

            if ((_monitorTraffic) && (_tempActiveWriters.ContainsKey(writer)))
            {
                try
                {
                    int overhead = GetOverhead(channel);
                    // Broadcast traffic is counted once per target. A 100-byte payload to 3
                    // clients gives (100 + 58) * 3 = 474 bytes.
                    _monitorOut.CaptureMessage(_tempActiveWriters[writer], (buffer.Length + overhead) * targets.Count);
                    _tempActiveWriters.Remove(writer);
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e.Message + "\n" + e.StackTrace);
                    throw;
                }
            }

            if (targets.Count > 0)
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    targets[i].SendPayload(buffer.InternalBuffer, buffer.Length, channel);
                }
            }
            writer.Dispose();
        }

        public void EndMessage(DataWriter writer, QoSChannel channel)
        {
            writer.Flush();
            ByteBuffer buffer = writer.BaseWriter.InternalBuffer;

            if ((_monitorTraffic) && (_tempActiveWriters.ContainsKey(writer)))
            {
                try
                {
                    int overhead = GetOverhead(channel);
                    // The count is taken from _clients, which holds only approved clients, so
                    // pending clients are neither counted nor sent to.
                    _monitorOut.CaptureMessage(_tempActiveWriters[writer], (buffer.Length + overhead) * _clients._list.Count);
                    _tempActiveWriters.Remove(writer);
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e.Message + "\n" + e.StackTrace);
                    throw;
                }
            }

            lock (_clients)
            if (_clients._list.Count > 0)
            {
                for (int i = 0; i < _clients._list.Count; i++)
                {
                    _clients[i].SendPayload(buffer.InternalBuffer, buffer.Length, channel);
                }
            }
            writer.Dispose();
        }

        private int GetOverhead(QoSChannel channel)
        {
            // A fixed 58 bytes is added per message for every channel. A 100-byte payload is
            // therefore counted as 158 bytes.
            return 58;
        }

        #region Handle Client stuff
        private void ServerOnClientConnected(RemoteClient remoteClient)
        {
            ServerClient newClient = new ServerClient(remoteClient, Server);
            newClient.ClientID = (uint)remoteClient.ClientID;
            newClient.EndpointSim = new EndpointSimulator();
            newClient.EndpointSim.Enabled = true;
            // The slot must be filled before the approval handler runs, because later messages and
            // disconnects find the client only through this index.
            _remoteClients[remoteClient.ClientIndex] = newClient;

            ServerClientApproval approval = new ServerClientApproval(newClient, remoteClient.ClientIndex);
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a null invocation. With no handler, every client is approved
            // at once.
            ServerApproveClient approveHandler = OnApproveClient;
            if (approveHandler != null)
                approveHandler(approval);
            else
                approval.Approve();

            // The handler may leave the approval Pending or Suspended; any state other than
            // Approved or Denied parks it in _pendingApprovals for EndpointTick to settle later.
            if (approval.ApprovalState == ClientApprovalState.Approved)
            {
                HandleApprovedClient(approval.Client, approval._clientSlot);
            }
            else if (approval.ApprovalState == ClientApprovalState.Denied)
            {
                newClient.Disconnect("Server denied connection");
            }
            else
            {
                lock (_pendingApprovals)
                    _pendingApprovals.Add(approval);
            }
        }

        internal void ServerOnClientDisconnected(RemoteClient remoteClient)
        {
            // A disconnect for a slot that was never filled, or was already cleared, only logs a
            // warning and returns, so a repeated disconnect is harmless.
            if (remoteClient == null) { return; }
            IServerClient disconnectedClient = _remoteClients[remoteClient.ClientIndex];

            if (disconnectedClient == null)
            {
                DebugLogger.LogWarning($"{nameof(remoteClient)} with Index {remoteClient.ClientIndex} and ID {remoteClient.ClientID} Disconnected but could not be cleaned up. Has it already been cleaned up?");
                return;
            }

            // A client that disconnects while still pending is dropped from the pending list, so
            // EndpointTick never approves or disconnects it afterwards.
            lock (_pendingApprovals)
            {
                for (int i = 0; i < _pendingApprovals.Count; i++)
                {
                    if (_pendingApprovals[i].Client == disconnectedClient)
                    {
                        _pendingApprovals.RemoveAt(i);
                        break;
                    }
                }
            }

            lock (_clients)
            {
                if (disconnectedClient.Room != null)
                {
                    disconnectedClient.Room.RemoveClient(disconnectedClient);
                }
            }

            // OnClientDisconnected is raised only for clients that were approved, so handlers
            // never see a client they were not told about on connect.
            if ((disconnectedClient.Approved) && (OnClientDisconnected != null))
                OnClientDisconnected.Invoke(disconnectedClient);

            // The slot is cleared before the client leaves _clients; from then on its messages are
            // dropped in ServerOnMessageReceived.
            _remoteClients[remoteClient.ClientIndex] = null;
            lock (_clients)
                _clients.Remove(disconnectedClient);
        }

        private void ServerOnMessageReceived(RemoteClient remoteClient, byte[] payload, int size)
        {
            if (remoteClient == null) { return; }
            // Packets from a slot with no ServerClient are ignored. Accepted packets go through
            // the client's reliable endpoint, possibly via its simulator, before
            // ProcessClientMessage sees them.
            IServerClient sender = _remoteClients[remoteClient.ClientIndex];
            if (sender == null) { return; }
            sender.ReceivePacket(payload, size, sender.EndpointSim);
        }

        private void ProcessClientMessage(IServerClient sender, byte[] payload, int size)
        {
            using (DataReader messageReader = DataReader.Get(payload, size))
            {
                ushort messageType = messageReader.ReadUInt16();
                if (_monitorTraffic)
                {
                    try
                    {
                        // Incoming size is counted with the unreliable overhead whatever channel
                        // carried the message, because the channel is not known at this point.
                        _monitorIn.CaptureMessage(messageType, size + GetOverhead(QoSChannel.Unreliable));
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e.Message + "\n" + e.StackTrace);
                        throw;
                    }
                }

                // The reader position just after the type is saved, so every listener, and then
                // the room, reads the payload from its start.
                DataReader.ReaderState state = messageReader.GetState();
                List<ServerMessageHandler> messageListeners = _messageListeners.GetList(messageType);
                if (messageListeners.Count > 0)
                {
                    for (int i = 0; i < messageListeners.Count; i++)
                    {
                        messageListeners[i](sender, messageReader);
                        // Restoring after each listener means a handler that reads part or all of
                        // the payload cannot shift what the next handler sees.
                        messageReader.SetState(state);
                    }
                }

                // The room receives the reader where the last listener left it after the reset, so
                // it also starts just after the type.
                if (sender.Room != null)
                {
                    sender.Room.HandleMessage(sender, messageType, messageReader);
                }
            }
        }
        #endregion

        #region Incoming Packet Handling
        private void HandleApprovedClient(IServerClient client, int slot)
        {
            // Approval flags the client, hooks its message handler, adds it to _clients, then
            // sends ClientApproved on the reliable channel. OnClientConnected comes last, so
            // handlers see a client that is fully registered.
            client.Approved = true;

            // Messages are processed only after approval; until then ReliableEndpoint drops them
            // because nothing is subscribed to OnMessageReceived.
            client.OnMessageReceived += ProcessClientMessage;

            lock (_clients)
                _clients.Add(client);

            // The message carries the client's ID as a UInt32, written right after the type.
            DataWriter message = BeginMessage((ushort)MessageTypes.ClientApproved);
            message.WriteUInt32(client.ClientID);
            EndMessage(client, message, QoSChannel.Reliable);

            OnClientConnected?.Invoke(client);
        }
        #endregion

        /// <summary>
        /// Ticks the server endpoints, sending traffic down to the clients and maining QoS between each endpoint
        /// </summary>
        private void EndpointTick()
        {
            // Monitor frames begin before any traffic is processed this tick, so this tick's sends
            // fall into the new frame.
            if (_monitorTraffic)
            {
                try
                {
                    _monitorIn.BeginFrame();
                    _monitorOut.BeginFrame();
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e.Message + "\n" + e.StackTrace);
                    throw;
                }
            }

            // Settled approvals are handled and removed inside the lock. The loop runs over a copy,
            // because a denied client's disconnect removes its entry from the list, and each state
            // is read once, so an approval settled on another thread meanwhile waits for the next
            // tick. Pending and Suspended entries stay parked.
            lock (_pendingApprovals)
            {
                if (_pendingApprovals.Count > 0)
                {
                    foreach (ServerClientApproval approval in _pendingApprovals.ToArray())
                    {
                        ClientApprovalState state = approval.ApprovalState;
                        if (state == ClientApprovalState.Approved)
                        {
                            HandleApprovedClient(approval.Client, approval._clientSlot);
                        }
                        else if (state == ClientApprovalState.Denied)
                        {
                            approval.Client.Disconnect("Server denied connection");
                        }

                        if (ApprovalHandled(state))
                            _pendingApprovals.Remove(approval);
                    }
                }
            }

            lock (_clients)
            {
                //All rooms will be updating their own clients
                //So I should only update clients who aren't in a room
                if (_clients._list.Count > 0)
                {
                    for (int i = 0; i < _clients._list.Count; i++)
                    {
                        // Clients in a room are not ticked here; only clients without a room have
                        // their endpoint updated by the server.
                        if (_clients[i].Room == null)
                        {
                            _clients[i].UpdateEndpoint();
                        }
                    }
                }
            }

            OnEndpointTick?.Invoke();
        }
        

        private bool ApprovalHandled(ClientApprovalState state)
        {
            return state == ClientApprovalState.Approved || state == ClientApprovalState.Denied;
        }
    }
}
