/*
 * Runs one game room on a background thread. A fixed-step loop ticks the simulation and stores a
 * global world snapshot per tick in a frame buffer. It also sends each client a per-client
 * snapshot capped at 2400 measured bytes, delta-encoded against the client's last acknowledged
 * snapshot when there is one, at a rate slowed by congestion levels derived from RTT. Clients join
 * and leave through locked queues that any thread may fill but only the work thread drains. The
 * message, entity, lookup and state members call AssertThread and must run on that thread once
 * Start has run. Init must run before Start, and subclasses hook in through the virtual On*
 * methods.
 */
using Neon.Core.Entities;
using Neon.Core.IO;
using Neon.Core.Server.CommandSystem;
using Neon.Core.Snapshot;
using Neon.Core.Utils;
using SYBEVAN.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Neon.Core.Server
{
    public abstract class ServerRoomBase : IServerRoom
    {
        /// <summary>
        /// RTT thresholds in milliseconds, the unit HandlePing stores. Level 0 goes to 1 at 250 or
        /// more, level 1 goes to 2 at 500 or more, level 2 falls back to 1 below 250, and level 1
        /// falls back to 0 below 200.
        /// </summary>
        private const float RTT_CONGESTION_DISABLE = 200f;
        private const float RTT_CONGESTION_LEVEL1 = 250f;
        private const float RTT_CONGESTION_LEVEL2 = 500f;

        protected IGameServer _parentServer;
        private ExposableList<IServerClient> _clients;
        private Thread _tickThread;
        private bool _isRunning;
        private bool _isPaused;
        private int _tickrate;
        private int _snapshotRate;
        /// <summary>
        /// Several handlers can be registered per message type, and HandleMessage calls each of
        /// them in turn.
        /// </summary>
        private ListTable<ushort, ServerMessageHandler> _messageListeners;
        private ExposableList<INetworkedEntity> _networkedEntities;
        private NetworkEntityID _nextEntityID;
        /// <summary>
        /// Only the GenerateSnapshot overload without a sequence advances this counter, and that
        /// overload serves only the per-tick global snapshots. Client snapshots reuse the newest
        /// frame's sequence instead.
        /// </summary>
        private SequenceNumber _nextSnapshotSequence;
        /// <summary>
        /// Either a plain 256-frame buffer, or a container that also feeds _savedSnapshots when
        /// Init gets an output file.
        /// </summary>
        private ISnapshotBuffer _snapshotFrameBuffer;
        private SerializableSnapshotBuffer _savedSnapshots;
        /// <summary>
        /// Scratch lists that RestoreState and GenerateSnapshot clear and reuse on the work thread.
        /// </summary>
        private List<WorldSnapshot.EntityInfo> _tempCreateList;
        private List<NetworkEntityID> _tempDestroyList;
        /// <summary>
        /// Counts the bytes a client snapshot would take without producing a message, so states can
        /// be added until the 2400-byte cap.
        /// </summary>
        private DataWriteMeasurer _measurer;
        private CommandLexer _cmdLexer;
        private ListTable<string, ServerRoomCommandHandler> _cmdHandlers;
        /// <summary>
        /// Room clock in seconds, advanced by tickStep on every unpaused tick.
        /// </summary>
        private double _roomTime;
        private ISBMLog _logger;
        /// <summary>
        /// AddClient and RemoveClient fill these queues under their locks from any thread.
        /// WorkThread drains them under the same locks.
        /// </summary>
        private Queue<IServerClient> _clientJoinQueue = new Queue<IServerClient>();
        private Queue<IServerClient> _clientLeaveQueue = new Queue<IServerClient>();

        public int Tickrate
        {
            get
            {
                return _tickrate;
            }
            set
            {
                // WorkThread divides 1.0 by this value, so zero and negative values are rejected.
                // WorkThread recomputes the step on every loop pass, so a new rate applies at
                // once.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                else
                {
                    _tickrate = value;
                }
            }
        }

        public int SnapshotRate
        {
            get
            {
                return _snapshotRate;
            }
            set
            {
                // Also used as a divisor, 1.0 / _snapshotRate, in WorkThread. Init sets it to 15.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                else
                {
                    _snapshotRate = value;
                }
            }
        }


        public IGameServer Server
        {
            get
            {
                return _parentServer;
            }
        }

        public ReadOnlyCollection<IServerClient> Clients
        {
            get
            {
                return _clients.ReadOnlyList;
            }
        }

        public bool IsPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                // While paused the loop keeps running: the tick accumulator is still drained, but
                // no ticks, room time or client snapshots happen.
                _isPaused = value;
            }
        }

        public ISBMLog DebugLogger
        {
            get
            {
                return _logger;
            }
            set
            {
                _logger = value;
            }
        }

        public double RoomTime
        {
            get
            {
                return _roomTime;
            }
            set
            {
                _roomTime = value;
            }
        }

        public Debug.IDebugDrawer DebugDrawer
        {
            get
            {
                return _parentServer.DebugDrawer;
            }
        }

        public bool IsCommand(string input)
        {
            return _cmdLexer.IsCommandString(input);
        }

        public void InvokeCommand(string input)
        {
            // Unlike CommandEngine, runs every listener registered under the name, in order. All
            // listeners get the same token list, so a listener that changes it affects the ones
            // after it. Text without tokens, or a name without listeners, does nothing.
            if (!IsCommand(input)) throw new InvalidOperationException("Attempted to invoke command with non-command string");
            List<string> tokens = new List<string>();
            _cmdLexer.Tokenize(input, tokens);
            if (tokens.Count == 0) return;
            List<ServerRoomCommandHandler> handlers = _cmdHandlers.GetList(tokens[0]);
            if (handlers.Count == 0) return;
            tokens.RemoveAt(0);
            for (int i = 0; i < handlers.Count; i++) handlers[i].Invoke(tokens);
        }

        public void AddCommandListener(string commandName, ServerRoomCommandHandler handler)
        {
            _cmdHandlers.AddValue(commandName, handler);
        }

        public void RemoveCommandListener(string commandName, ServerRoomCommandHandler handler)
        {
            _cmdHandlers.RemoveValue(commandName, handler);
        }

        public void AddMessageListener(ushort messageType, ServerMessageHandler handler)
        {
            _messageListeners.AddValue(messageType, handler);
        }

        public void RemoveMessageListener(ushort messageType, ServerMessageHandler handler)
        {
            _messageListeners.RemoveValue(messageType, handler);
        }

        public DataWriter BeginMessage(ushort messageType)
        {
            // Before Start _tickThread is null and AssertThread passes on any thread; after Start
            // only the work thread may send.
            AssertThread();
            return _parentServer.BeginMessage(messageType);
        }

        public void EndMessage(DataWriter writer, QoSChannel channel)
        {
            AssertThread();
            // Broadcasts to the clients already in _clients. Clients still waiting in the join
            // queue get nothing.
            _parentServer.EndMessage(_clients.InternalList, writer, channel);
        }

        public void EndMessage(IServerClient target, DataWriter writer, QoSChannel channel)
        {
            AssertThread();
            _parentServer.EndMessage(target, writer, channel);
        }

        public void EndMessage(List<IServerClient> targets, DataWriter writer, QoSChannel channel)
        {
            AssertThread();
            _parentServer.EndMessage(targets, writer, channel);
        }

        /// <summary>
        /// Sets defaults and picks the snapshot buffers. With an output file, each frame goes both
        /// to a 256-frame memory buffer and to the file-backed buffer, and FileMode.Create
        /// truncates an existing file. OnRoomStarted runs here, on the caller's thread, before the
        /// work thread exists.
        /// </summary>
        public void Init(IGameServer server, int tickrate, string outputFile = null)
        {
            if (tickrate <= 0) throw new ArgumentOutOfRangeException("tickrate");
            _tickrate = tickrate;
            _snapshotRate = 15;
            _nextEntityID = NetworkEntityID.Default;
            _nextSnapshotSequence = (SequenceNumber)0;
            _cmdLexer = new CommandLexer();
            _cmdHandlers = new ListTable<string, ServerRoomCommandHandler>();
            _networkedEntities = new ExposableList<INetworkedEntity>();
            if (outputFile != null)
            {
                _savedSnapshots = new SerializableSnapshotBuffer(new FileStream(outputFile, FileMode.Create), 128);
                ISnapshotBuffer frameBuffer = new SnapshotBuffer(256);

                _snapshotFrameBuffer = new SnapshotBufferContainer(new ISnapshotBuffer[] { frameBuffer, _savedSnapshots });
            }
            else
            {
                _savedSnapshots = null;
                _snapshotFrameBuffer = new SnapshotBuffer(256);
            }
            _tempCreateList = new List<WorldSnapshot.EntityInfo>();
            _tempDestroyList = new List<NetworkEntityID>();
            _measurer = new DataWriteMeasurer();
            _messageListeners = new ListTable<ushort, ServerMessageHandler>();
            if (server == null) throw new ArgumentNullException("server");
            _parentServer = server;
            _clients = new ExposableList<IServerClient>();
            // Message type 6 is the ping that WorkThread broadcasts and clients echo back.
            // HandlePing answers it with type 7.
            AddMessageListener(6, new ServerMessageHandler(HandlePing));
            OnRoomStarted();
        }

        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive. From here on,
        /// AssertThread rejects calls from other threads.
        /// </summary>
        public void Start()
        {
            _isRunning = true;
            _tickThread = new Thread(new ParameterizedThreadStart(WorkThread));
            _tickThread.IsBackground = true;
            _tickThread.Priority = ThreadPriority.Highest;
            _tickThread.Start();
        }

        public void Shutdown()
        {
            // Shutdown needs Start to have run, since it joins _tickThread. Clearing the flag lets
            // the loop exit at its next check. OnRoomStopped and the file close run on the
            // caller's thread before Join returns.
            _isRunning = false;
            OnRoomStopped();
            if (_savedSnapshots != null) _savedSnapshots.Close();
            _tickThread.Join();
        }

        public void HandleMessage(IServerClient sender, ushort messageType, DataReader reader)
        {
            AssertThread();
            // Every client message begins with a ushort snapshot sequence. The stored
            // acknowledgement only moves forward, so a late message carrying an older sequence
            // leaves it unchanged.
            SequenceNumber seq = (SequenceNumber)reader.ReadUInt16();
            if (seq > sender.LastAckedSnapshotSequence)
            {
                sender.LastAckedSnapshotSequence = seq;
            }
            // Saved after the sequence header so that each listener starts reading the payload at
            // the same place.
            DataReader.ReaderState state = reader.GetState();
            List<ServerMessageHandler> list = _messageListeners.GetList(messageType);
            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].Invoke(sender, reader);
                    // Rewinds the reader after each listener, so one listener's partial read does
                    // not shift where the next one starts.
                    reader.SetState(state);
                }
            }
        }

        public void AddClient(IServerClient client)
        {
            // Room is set at once, but the client enters _clients only when the work thread drains
            // the queue, and that waits until the frame buffer holds at least one snapshot.
            if (client.Room == this) throw new InvalidOperationException("Client is already in room");
            if (client.Room != null) throw new InvalidOperationException("Client is already in a room");
            client.Room = this;
            lock (_clientJoinQueue)
            {
                _clientJoinQueue.Enqueue(client);
            }
        }

        public void RemoveClient(IServerClient client)
        {
            if (client.Room != this) throw new InvalidOperationException("Cannot remove client from room it hasn't been added to");
            // Clearing Room here also cancels a join that has not been drained yet, because
            // HandleClientJoin skips clients whose Room is no longer this room.
            client.Room = null;
            lock (_clientLeaveQueue)
            {
                _clientLeaveQueue.Enqueue(client);
            }
        }

        /// <summary>
        /// Linear search over joined clients; returns null when no client has the ID.
        /// </summary>
        public IServerClient FindClient(uint clientID)
        {
            AssertThread();
            int count = _clients._list.Count;
            for (int i = 0; i < count; i++)
            {
                if (_clients[i].ClientID == clientID)
                {
                    return _clients[i];
                }
            }
            return null;
        }

        public void Spawn(INetworkedEntity entity)
        {
            AssertThread();
            // A NetworkID of 0 marks an entity as not spawned, and Despawn resets it to 0 so the
            // entity can be spawned again.
            if (entity.NetworkID.Value != 0)
            {
                DebugLogger.LogWarning("Tried to spawn an entity which has already been spawned");
                return;
            }
            entity.NetworkID = _nextEntityID;
            // Advances the counter until it names no live entity, so an ID in use is not handed
            // out next time.
            do
            {
                _nextEntityID.Increment();
            }
            while (FindByNetworkID(_nextEntityID) != null);
            _networkedEntities.Add(entity);
            int count = _clients._list.Count;
            // Queues the new entity for every joined client without checking IsRelevantTo, unlike
            // HandleClientJoin.
            for (int i = 0; i < count; i++)
            {
                _clients[i].PushEntityOntoQueue(entity, true);
            }
            entity.OnSpawn();
        }

        public void Despawn(INetworkedEntity entity)
        {
            AssertThread();
            if (entity.NetworkID.Value == 0)
            {
                DebugLogger.LogWarning("Tried to despawn inactive entity of type " + entity.GetType().Name);
                return;
            }
            // The entity must be in this room's list. An ID alone is not enough, so an entity from
            // another room only logs an error.
            int index = _networkedEntities.IndexOf(entity);
            if (index == -1)
            {
                DebugLogger.LogError("Tried to despawn entity from room it does not exist in");
                return;
            }
            _networkedEntities.RemoveAt(index);
            int count = _clients._list.Count;
            for (int i = 0; i < count; i++)
            {
                // Takes the entity out of every client's queue before its ID is cleared.
                _clients[i].RemoveEntityFromQueue(entity);
            }
            entity.NetworkID = new NetworkEntityID(0u);
            entity.OnDespawn();
        }

        public INetworkedEntity FindByNetworkID(NetworkEntityID entityID)
        {
            AssertThread();
            int count = _networkedEntities._list.Count;
            for (int i = 0; i < count; i++)
            {
                if (_networkedEntities[i].NetworkID == entityID)
                {
                    return _networkedEntities[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the newest buffered frame so the caller can put the world back with RestoreState
        /// after rolling it back. For example, RewindState(3) loads the frame 3 back, and passing
        /// the returned snapshot to RestoreState returns to the present.
        /// </summary>
        public WorldSnapshot RewindState(int ticksRewind)
        {
            AssertThread();
            WorldSnapshot relative = _snapshotFrameBuffer.FindRelative(0);
            WorldSnapshot worldSnapshot = _snapshotFrameBuffer.FindRelative(ticksRewind);
            RestoreState(worldSnapshot);
            return relative;
        }

        public void RestoreState(WorldSnapshot snapshot)
        {
            AssertThread();
            // With no buffered frames there is nothing to diff against, so every entity is
            // despawned and the snapshot's entities are rebuilt from the entity table with their
            // stored IDs. This path does not call OnSpawn.
            if (_snapshotFrameBuffer.SnapshotCount == 0)
            {
                while (_networkedEntities._list.Count > 0)
                {
                    Despawn(_networkedEntities[0]);
                }
                for (int i = 0; i < snapshot.EntityList.Count; i++)
                {
                    WorldSnapshot.EntityInfo entityInfo = snapshot.EntityList[i];
                    INetworkedEntity networkedEntity = Server.EntityTable.Instantiate(entityInfo._spawnID);
                    // IDs are assigned directly rather than through Spawn, so _nextEntityID is not
                    // advanced here.
                    networkedEntity.NetworkID = entityInfo._entityID;
                    _networkedEntities.Add(networkedEntity);
                    int count = _clients._list.Count;
                    for (int j = 0; j < count; j++)
                    {
                        _clients[j].PushEntityOntoQueue(networkedEntity, true);
                    }
                }
            }
            else
            {
                _tempCreateList.Clear();
                _tempDestroyList.Clear();
                // Otherwise diffs against the newest frame, which is taken to match the live
                // world. Destroys run first, then creates, which get OnSpawn and are queued for
                // every client.
                WorldSnapshot relative = _snapshotFrameBuffer.FindRelative(0);
                snapshot.GetCreatedEntities(relative, _tempCreateList);
                snapshot.GetDestroyedEntities(relative, _tempDestroyList);
                int listCount = _tempDestroyList.Count;
                for (int k = 0; k < listCount; k++)
                {
                    INetworkedEntity destroyedEntity = FindByNetworkID(_tempDestroyList[k]);
                    if (destroyedEntity == null)
                    {
                        DebugLogger.LogError("Snapshot diff indicates deletion for entity that doesn't exist!");
                    }
                    else
                    {
                        Despawn(destroyedEntity);
                    }
                }
                listCount = _tempCreateList.Count;
                for (int l = 0; l < listCount; l++)
                {
                    WorldSnapshot.EntityInfo createdInfo = _tempCreateList[l];
                    INetworkedEntity createdEntity = Server.EntityTable.Instantiate(createdInfo._spawnID);
                    createdEntity.NetworkID = createdInfo._entityID;
                    _networkedEntities.Add(createdEntity);
                    createdEntity.OnSpawn();
                    // Uses a separate count for the clients so the outer create loop keeps its bound.
                    int clientCount = _clients._list.Count;
                    for (int m = 0; m < clientCount; m++)
                    {
                        _clients[m].PushEntityOntoQueue(createdEntity, true);
                    }
                }
            }
            // Both paths end here. Each entity state in the snapshot is applied with the current
            // room time, and a state for an unknown entity only logs an error.
            for (int n = 0; n < snapshot.States.Count; n++)
            {
                WorldSnapshot.EntityState entityState = snapshot.States[n];
                INetworkedEntity stateEntity = FindByNetworkID(entityState._entityID);
                if (stateEntity == null)
                {
                    DebugLogger.LogError("Found entity state in snapshot not contained in snapshot header");
                }
                else
                {
                    stateEntity.SetState(entityState._state, (float)_roomTime);
                }
            }
        }

        private WorldSnapshot GenerateSnapshot(IServerClient client, bool isDelta, bool capStates)
        {
            // Takes the next global sequence, then advances it, so consecutive per-tick snapshots
            // get consecutive sequence numbers.
            WorldSnapshot result = GenerateSnapshot(client, _nextSnapshotSequence, isDelta, capStates);
            _nextSnapshotSequence.Increment();
            return result;
        }

        /// <summary>
        /// Collects the entities that IsRelevantTo accepts, with a null client for the global
        /// snapshot. Uncapped snapshots pass true for both AddEntity flags. Capped ones need a
        /// client: they measure the header, then add states from the client's entity queue until
        /// the measured size reaches 2400 bytes.
        /// </summary>
        private WorldSnapshot GenerateSnapshot(IServerClient client, SequenceNumber sequenceNumber, bool isDelta, bool capStates)
        {
            if (client == null && capStates)
            {
                throw new NotImplementedException("Not implemented: generating global states with a state cap");
            }
            WorldSnapshot worldSnapshot = WorldSnapshot.Get(sequenceNumber);
            worldSnapshot.Timestamp = _roomTime;
            int count = _networkedEntities._list.Count;
            for (int i = 0; i < count; i++)
            {
                if (_networkedEntities[i].IsRelevantTo(client))
                {
                    worldSnapshot.AddEntity(_networkedEntities[i], client, !capStates, !capStates);
                }
            }
            if (capStates)
            {
                // Measures the same prefix SendSnapshot writes: a delta flag and, when there is an
                // acknowledged snapshot, its ushort sequence.
                _measurer.Reset();
                if (isDelta && client.LastAckedSnapshot != null)
                {
                    _measurer.WriteBool(value: true);
                    _measurer.WriteUInt16((ushort)client.LastAckedSnapshotSequence);
                }
                else
                {
                    _measurer.WriteBool(value: false);
                }
                // Entities created since the client's acknowledged snapshot are taken out of its
                // queue and pushed back with true, the same flag Spawn uses for new entities.
                if (client.LastAckedSnapshot != null)
                {
                    _tempCreateList.Clear();
                    worldSnapshot.GetCreatedEntities(client.LastAckedSnapshot, _tempCreateList);
                    for (int j = 0; j < _tempCreateList.Count; j++)
                    {
                        INetworkedEntity entity = FindByNetworkID(_tempCreateList[j]._entityID);
                        client.RemoveEntityFromQueue(entity);
                        client.PushEntityOntoQueue(entity, true);
                    }
                }
                // The header is either full or a delta against the acknowledged snapshot, matching
                // Serialize or SerializeDelta in SendSnapshot.
                if (client.LastAckedSnapshot == null)
                {
                    _measurer.WriteBool(value: false);
                    worldSnapshot.SerializeHeader(_measurer);
                }
                else
                {
                    _measurer.WriteBool(value: true);
                    worldSnapshot.SerializeDeltaHeader(client.LastAckedSnapshot, _measurer, sorted: true);
                }
                // If the header alone reaches the cap, the snapshot still goes out. The first
                // queued state measured below will then also be over the cap, so no states are
                // added.
                if (_measurer.Position >= 2400)
                {
                    DebugLogger.LogWarning("Delete/create already exceeds max size!! Num entities: " + worldSnapshot.EntityList.Count);
                }
                _measurer.WriteBool(isDelta && client.LastAckedSnapshot != null);
                // The measurer is restored to this point before each entity is measured, and the
                // point moves forward only when an entity is accepted.
                DataWriteMeasurer.MeasureState state = _measurer.GetState();
                while (client.DequeueEntity(out var queuedEntity))
                {
                    // A queued entity that is not in this snapshot's entity list is dequeued and
                    // not pushed back, so it leaves the queue.
                    if (worldSnapshot.FindInfoByNetworkID(queuedEntity.NetworkID).HasValue)
                    {
                        // The entity is re-queued with false before any size check, so an entity
                        // cut off by the cap is still queued for a later snapshot.
                        client.PushEntityOntoQueue(queuedEntity, false);
                        if (client != null && !queuedEntity.IsRelevantTo(client))
                        {
                            continue;
                        }
                        ISerializable serializable = null;
                        if (client.LastAckedSnapshot != null)
                        {
                            serializable = client.LastAckedSnapshot.FindState(queuedEntity.NetworkID);
                        }
                        // Position here includes the state count written for the previous entity.
                        // Rewinding to the last accepted state and then writing this entity plus a
                        // new count makes sizeDelta the growth this one entity causes. The count
                        // is written after stateAfterEntity is taken, so the next entity
                        // overwrites it and the count is measured only once.
                        int position = (int)_measurer.Position;
                        _measurer.SetState(state);
                        if (isDelta && client.LastAckedSnapshot != null)
                        {
                            worldSnapshot.DummySerializeDeltaState(queuedEntity, serializable, client, client.LastAckedSnapshot, _measurer);
                        }
                        else
                        {
                            worldSnapshot.DummySerializeState(queuedEntity, client, _measurer);
                        }
                        DataWriteMeasurer.MeasureState stateAfterEntity = _measurer.GetState();
                        _measurer.WriteVarInt32(worldSnapshot.States.Count + 1);
                        _measurer.Flush();
                        int sizeDelta = (int)_measurer.Position - position;
                        // Reaching the cap stops the loop, so this entity and everything still
                        // queued wait for a later snapshot.
                        if (_measurer.Position >= 2400)
                        {
                            DebugLogger.Log("Reached max size at " + _measurer.Position + ", " + sizeDelta + ". Attempted to pack states into snapshot: " + worldSnapshot.States.Count + " (last acked snapshot: " + client.LastAckedSnapshotSequence + ")");
                            break;
                        }
                        worldSnapshot.AddState(queuedEntity, client, serializable == null);
                        state = stateAfterEntity;
                    }
                }
                client.UpdateQueue();
            }
            return worldSnapshot;
        }

        private void SendSnapshot(WorldSnapshot snapshot, IServerClient client, bool delta)
        {
            // Message type 3. The leading bool tells the client whether the body is a delta
            // against the ushort sequence that follows it.
            DataWriter dataWriter = BeginMessage(3);
            WorldSnapshot lastAckedSnapshot = client.LastAckedSnapshot;
            if (lastAckedSnapshot == null)
            {
                dataWriter.WriteBool(value: false);
                snapshot.Serialize(dataWriter);
            }
            else
            {
                dataWriter.WriteBool(value: true);
                dataWriter.WriteUInt16((ushort)lastAckedSnapshot.Sequence);
                snapshot.SerializeDelta(lastAckedSnapshot, dataWriter, delta, sorted: true);
            }
            // Recorded in the client's snapshot history before the message is handed to the
            // unreliable channel.
            client.AddSnapshot(snapshot);
            EndMessage(client, dataWriter, QoSChannel.Unreliable);
        }

        private void HandlePing(IServerClient sender, DataReader reader)
        {
            // Reads back the server time from the type 6 ping, then the client's own time. Sent at
            // 100.000 s and received at 100.180 s gives an RTT of 180 ms.
            double serverTimestamp = reader.ReadDouble();
            double clientTimestamp = reader.ReadDouble();
            double totalSeconds = DateTimeEx.GetTotalSeconds(DateTime.UtcNow);
            double rttSeconds = totalSeconds - serverTimestamp;
            sender.RTT = (float)(rttSeconds * 1000.0);
            // The type 7 reply echoes the client's timestamp, so the client can work out its own
            // round trip.
            DataWriter dataWriter = BeginMessage(7);
            dataWriter.WriteDouble(clientTimestamp);
            EndMessage(sender, dataWriter, QoSChannel.Unreliable);
        }

        private void WorkThread(object context)
        {
            Stopwatch stopwatch = new Stopwatch();
            // Converts Stopwatch ticks to seconds.
            double secondsPerTick = 1.0 / (double)Stopwatch.Frequency;
            double tickAccumulator = 0.0;
            double snapshotAccumulator = 0.0;
            double pingAccumulator = 0.0;
            // Read before the stopwatch starts, so it is 0 and the first pass measures from the
            // start.
            long lastElapsedTicks = stopwatch.ElapsedTicks;
            stopwatch.Start();
            try
            {
                while (_isRunning)
                {
                    // Leaves are processed first on every pass, so a removed client gets no more
                    // snapshots from this room.
                    lock (_clientLeaveQueue)
                    {
                        while (_clientLeaveQueue.Count > 0)
                        {
                            HandleClientLeave(_clientLeaveQueue.Dequeue());
                        }
                    }
                    int count = _clients._list.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _clients[i].UpdateEndpoint();
                    }
                    long elapsedTicks = stopwatch.ElapsedTicks;
                    double elapsedSeconds = (double)(elapsedTicks - lastElapsedTicks) * secondsPerTick;
                    tickAccumulator += elapsedSeconds;
                    snapshotAccumulator += elapsedSeconds;
                    pingAccumulator += elapsedSeconds;
                    // Recomputed on every pass and capped at 50 ms. A tickrate of 10 gives 0.1 s,
                    // which is cut to 0.05, so the room still ticks 20 times a second with dt =
                    // 0.05.
                    double tickStep = 1.0 / (double)_tickrate;
                    double snapshotInterval = 1.0 / (double)_snapshotRate;
                    if (tickStep > 0.05)
                    {
                        tickStep = 0.05;
                    }
                    // Fixed-step catch-up. With 0.12 s elapsed and a step of 1/60, seven ticks run
                    // and about 0.0033 s carries over. While paused the accumulator is still
                    // drained, so time does not pile up for after resuming.
                    while (tickAccumulator >= tickStep)
                    {
                        tickAccumulator -= tickStep;
                        if (!_isPaused)
                        {
                            _roomTime += (float)tickStep;
                            OnTick((float)tickStep);
                            // Each tick stores one global snapshot with a new sequence. Rewind,
                            // restore and client deltas all read from this buffer.
                            WorldSnapshot snapshot = GenerateSnapshot(null, isDelta: false, capStates: false);
                            _snapshotFrameBuffer.AddSnapshot(snapshot);
                        }
                    }
                    // Joins wait for a first frame because HandleClientJoin reads FindRelative(0).
                    if (_snapshotFrameBuffer.SnapshotCount > 0)
                    {
                        lock (_clientJoinQueue)
                        {
                            while (_clientJoinQueue.Count > 0)
                            {
                                HandleClientJoin(_clientJoinQueue.Dequeue());
                            }
                        }
                    }
                    if (!_isPaused)
                    {
                        // isDelta stays false, so every client snapshot below is passed true for
                        // delta. That takes effect when the client has an acknowledged snapshot.
                        bool isDelta = false;
                        count = _clients._list.Count;
                        for (int j = 0; j < count; j++)
                        {
                            IServerClient serverClient = _clients[j];
                            serverClient.TimeSinceLastSnapshot += elapsedSeconds;

                            // Hysteresis between levels. At level 1, an RTT of 220 keeps the level
                            // at 1, 150 drops it to 0 and 520 raises it to 2.
                            if (serverClient.CongestionControlLevel == 2)
                            {
                                if (serverClient.RTT < RTT_CONGESTION_LEVEL1)
                                {
                                    serverClient.CongestionControlLevel = 1;
                                }
                            }
                            else if (serverClient.CongestionControlLevel == 1)
                            {
                                if (serverClient.RTT >= RTT_CONGESTION_LEVEL2)
                                {
                                    serverClient.CongestionControlLevel = 2;
                                }
                                else if (serverClient.RTT < RTT_CONGESTION_DISABLE)
                                {
                                    serverClient.CongestionControlLevel = 0;
                                }
                            }
                            else if (serverClient.RTT >= RTT_CONGESTION_LEVEL1)
                            {
                                serverClient.CongestionControlLevel = 1;
                            }
                            double clientSnapshotInterval = snapshotInterval;
                            if (serverClient.CongestionControlLevel > 0)
                            {
                                // Stretches the interval: at 15 per second the interval is about
                                // 66.7 ms, level 1 makes it about 133.3 ms and level 2 about 266.7 ms.
                                clientSnapshotInterval *= (double)(serverClient.CongestionControlLevel * 2);
                            }
                            // The timer resets to zero, dropping any overshoot. Each client
                            // snapshot takes the newest frame's sequence, so the sequences clients
                            // acknowledge are the frame buffer's own.
                            if (serverClient.TimeSinceLastSnapshot >= clientSnapshotInterval)
                            {
                                serverClient.TimeSinceLastSnapshot = 0.0;
                                WorldSnapshot relative = _snapshotFrameBuffer.FindRelative(0);
                                WorldSnapshot clientSnapshot = GenerateSnapshot(serverClient, relative.Sequence, !isDelta, capStates: true);
                                SendSnapshot(clientSnapshot, _clients[j], !isDelta);
                            }
                        }
                    }
                    // About once a second, sends every joined client a ping carrying the current
                    // UTC time in seconds. The accumulator resets to zero rather than subtracting
                    // one second.
                    if (pingAccumulator >= 1.0)
                    {
                        DataWriter dataWriter = BeginMessage(6);
                        dataWriter.WriteDouble(DateTimeEx.GetTotalSeconds(DateTime.UtcNow));
                        EndMessage(dataWriter, QoSChannel.Unreliable);
                        pingAccumulator = 0.0;
                    }
                    lastElapsedTicks = elapsedTicks;
                    // Sleeps for the rest of the step, truncated to whole milliseconds. With a
                    // step of 16.7 ms and 5 ms since the previous reading, it sleeps 11 ms.
                    double sleepSeconds = tickStep - elapsedSeconds;
                    if (sleepSeconds > 0.0)
                    {
                        Thread.Sleep((int)(sleepSeconds * 1000.0));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop and the room stops ticking. Every client is
                // disconnected, the exception is logged and the subclass hook runs.
                for (int k = 0; k < _clients.InternalList.Count; k++)
                {
                    _clients[k].Disconnect(null);
                }
                DebugLogger.LogException(ex);
                OnUnhandledRoomException(ex);
            }
            stopwatch.Stop();
        }

        protected void AssertThread()
        {
            // Passes on any thread before Start, and afterwards only on the work thread.
            if (_tickThread != null && Thread.CurrentThread != _tickThread)
            {
                throw new InvalidOperationException("This method may not be called from outside of this room's own work thread!");
            }
        }

        private void HandleClientJoin(IServerClient client)
        {
            // Skips clients removed, or moved elsewhere, after they were queued.
            if (client.Room != this) return;
            _clients.Add(client);
            int count = _networkedEntities._list.Count;
            for (int i = 0; i < count; i++)
            {
                if (_networkedEntities[i].IsRelevantTo(client))
                {
                    client.PushEntityOntoQueue(_networkedEntities[i], true);
                }
            }
            // The join message, type 1, carries the room time as a float and a full uncapped
            // snapshot using the newest frame's sequence. That snapshot is marked acknowledged, so
            // the next client snapshot can be a delta against it. OnClientJoined appends after the
            // snapshot, then the message is sent reliably.
            DataWriter dataWriter = _parentServer.BeginMessage(1);
            dataWriter.WriteSingle((float)_roomTime);
            WorldSnapshot relative = _snapshotFrameBuffer.FindRelative(0);
            WorldSnapshot worldSnapshot = GenerateSnapshot(client, relative.Sequence, isDelta: false, capStates: false);
            client.LastAckedSnapshotSequence = worldSnapshot.Sequence;
            worldSnapshot.Serialize(dataWriter);
            client.AddSnapshot(worldSnapshot);
            OnClientJoined(client, dataWriter);
            _parentServer.EndMessage(client, dataWriter, QoSChannel.Reliable);
        }

        private void HandleClientLeave(IServerClient client)
        {
            // Removes the client, runs the subclass hook, then sends the departing client an empty
            // type 2 message on the reliable channel.
            _clients.Remove(client);
            OnClientLeft(client);
            DataWriter writer = _parentServer.BeginMessage(2);
            _parentServer.EndMessage(client, writer, QoSChannel.Reliable);
        }

        /// <summary>
        /// Invoked when an unhandled room exception occurs (room has stopped)
        /// </summary>
        public virtual void OnUnhandledRoomException(Exception e)
        {
        }

        /// <summary>
        /// Invoked when the room has been initialized
        /// </summary>
        public virtual void OnRoomStarted()
        {
        }

        /// <summary>
        /// Invoked when the room has been stopped
        /// </summary>
        public virtual void OnRoomStopped()
        {
        }

        /// <summary>
        /// Invoked when a client has joined the room
        /// </summary>
        /// <param name="writer">
        /// DataWriter containing JoinAccept message
        /// Append extra relevant information here
        /// </param>
        public virtual void OnClientJoined(IServerClient client, DataWriter writer)
        {
        }

        /// <summary>
        /// Invoked when a client has left the room
        /// </summary>
        public virtual void OnClientLeft(IServerClient client)
        {
        }

        /// <summary>
        /// Invoked at the beginning of the server tick
        /// </summary>
        public virtual void OnTick(float dt)
        {
        }

        public virtual void DrawDebugOverlay()
        {
        }
    }
}
