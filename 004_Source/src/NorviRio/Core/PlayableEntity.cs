using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorviRio.Core
{
    /// <summary>
    /// Base for player-driven entities. The owner client predicts and replays inputs, the server
    /// queues and runs inputs and keeps rewind history, and other clients interpolate between
    /// received states.
    /// </summary>
    public abstract class PlayableEntity<T, U, V, HistoryType> : ActorEntity<T, U>, IPlayableEntity, IRewindableEntity
        where T : PlayableEntity<T, U, V, HistoryType>, new()
        where U : Data.PlayableEntityNetState, new()
        where V : struct
        where HistoryType : struct
    {
        /// <summary>
        /// One snapshot of game state together with the network time it belongs to.
        /// </summary>
        private struct StoredHistoryState
        {
            // Frame number corresponding to state
            public HistoryType State;
            public double Timestamp;

            public void Set(ref HistoryType state, ref double timestamp)
            {
                State = state;
                Timestamp = timestamp;
            }

            public void Copy(ref StoredHistoryState other)
            {
                State = other.State;
                Timestamp = other.Timestamp;
            }
        }

        /// <summary>
        /// One predicted input on the owner client, kept with the state it produced so it can be
        /// compared with the server and replayed.
        /// </summary>
        protected struct StoredInputFrame
        {
            public HistoryType State;
            public PlayerInputState Input;
            public V Meta;
            public SequenceNumber FrameNumber;
            public float DT;
        }

        /// <summary>
        /// The max amount of inputs that can be sent to the server
        /// at once.
        /// </summary>
        public int MaxInputBuffer = 8;

        /// <summary>
        /// Times per second the client should send its inputs to the server.
        /// </summary>
        public int InputSendRate = 30;

        /// <summary>
        /// The server plays the queue once it holds at least this many inputs. When it fills up, it
        /// is drained down to max(this, 1).
        /// </summary>
        public int ServerInputBufferMin;
        public int ServerInputBufferMax = 4;
        /// <summary>
        /// How long, in seconds, the server repeats the last input after the queue empties before
        /// it stops processing.
        /// </summary>
        public float ServerInputExtrapolationTime = 1.00f;

        public float ClientInterpolationBackTime = 0.10f;
        /// <summary>
        /// How long, in seconds, a remote copy may extrapolate without a newer state before
        /// extrapolation stops.
        /// </summary>
        public float ClientInputExtrapolationTime = 1.00f;

        /// <summary>
        /// A copy of historical states.
        /// </summary>
        private StoredHistoryState[] _historyBuffer = new StoredHistoryState[64];
        private int _historyBufferCount;

        /// <summary>
        /// A copy of rewindable historical states.
        /// </summary>
        private StoredHistoryState[] _rewindBuffer = new StoredHistoryState[256];
        private int _rewindBufferCount;
        private HistoryType? _restoreState;

        /// <summary>
        /// A list of previous inputs that are being stored on the client
        /// and replayed when the server sends a new state with a different
        /// result than the current client state.
        /// 
        /// Only the owner client can modify this buffer.
        /// </summary>
        protected SequenceNumber _sentInputSequence = (SequenceNumber)0;
        private StoredInputFrame[] _inputBuffer = new StoredInputFrame[256];
        private int _inputBufferCount;

        /// <summary>
        /// The list of inputs being received by the client from the server.
        /// </summary>
        protected SequenceNumber _receivedInputSequence = (SequenceNumber)0;

        /// <summary>
        /// The sequence number of the last input that had been processed
        /// on the server. There may be more inputs in the queue, they were
        /// not timed correctly so they're being queued up for later.
        /// </summary>
        protected SequenceNumber _serverLastPlayedInputSequence = (SequenceNumber)0;

        /// <summary>
        /// The last input frame that was played on the server. Replayed
        /// while the server is extrapolating input.
        /// </summary>
        private StoredInputFrame _serverLastPlayedInput;

        /// <summary>
        /// Using queue prevents having to splice during consumption,
        /// but it does make it harder to add inputs in the middle.
        /// 
        /// While it would be nice to have better support for re-ordering,
        /// most input bufferring/jitter correction algorithms that use
        /// extrapolation do not re-order.
        /// </summary>
        private Queue<StoredInputFrame> _inputQueue;
        private bool _isProcessingInputQueue;
        private bool _isServerExtrapolatingInput;
        private float _serverInputExtrapolatedTime;

        protected bool _isClientExtrapolatingInput;
        private float _clientInputExtrapolatedTime;

        /// <summary>
        /// This will be set to true if a desync occurs. It basically
        /// makes the input processor simulate the corrected result
        /// immediately, even if the input queue runs out. This will
        /// be set to false when there are no more inputs left to
        /// replay after a desync.
        /// </summary>
        protected bool _isSimulatingCorrection;

        private float _inputSendTimer;

        /// <summary>
        /// Apply a physics force to the entity.
        /// </summary>
        public abstract void AddForce(Vector2D force);

        /// <summary>
        /// Get the next game state frame.
        /// </summary>
        protected abstract HistoryType GetFrame();

        /// <summary>
        /// Set the game state.
        /// </summary>
        protected abstract void SetFrame(HistoryType frame);

        /// <summary>
        /// Read a game state from a game state packet.
        /// </summary>
        protected abstract HistoryType ReadFrame(U state);

        /// <summary>
        /// Write a game state to a game state packet.
        /// </summary>
        protected abstract void StoreFrame(HistoryType frame, U state);
        
        /// <summary>
        /// Interpolate between two historical states.
        /// </summary>
        protected abstract HistoryType InterpolateFrame(HistoryType lhs, HistoryType rhs, float duration, float t);

        /// <summary>
        /// Compare two states for differences. Used for desync.
        /// </summary>
        protected abstract bool CompareDesync(HistoryType lhs, HistoryType rhs);

        /// <summary>
        /// Simulate input on the client while no state is available to interpolate to.
        /// </summary>
        protected abstract void ProcessClientExtrapolatedInput(float dt);

        /// <summary>
        /// When desync occurs, this is the state we are going to from correctState.
        /// </summary>
        /// <param name="prevState"></param>
        /// <param name="correctState"></param>
        protected virtual void OnDesync(HistoryType prevState, HistoryType correctState)
        {   
        }

        [JsonIgnore]
        public virtual Vector2D Velocity { get { return Vector2D.Zero; } set { } }

        protected override bool AutoSerializePositionAngle { get { return false; } }

        [JsonIgnore]
        public bool WasDisabled { get; set; }

        [JsonIgnore]
        public int InputQueueCount { get { return _inputQueue.Count; } }

        [JsonIgnore]
        public bool DisableRewinding { get; set; }

        [JsonIgnore]
        public bool DisableInputs { get; set; }

        [JsonIgnore]
        public bool SkipInterpolation { get; set; }

        [JsonIgnore]
        public float RewindInterpolationBackTime { get { return ClientInterpolationBackTime; } }

        /// <summary>
        /// Half the server queue limit, for example 4 / 2 = 2 inputs, used as an estimate of queued
        /// input delay when rewinding.
        /// </summary>
        [JsonIgnore]
        public int RewindAverageInputQueue { get { return ServerInputBufferMax / 2; } }

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);
            // This tells the owner client which of its inputs the state reflects, so it can find
            // the matching frame and replay the rest.
            state.LastProcessedInputSequence = (ushort)_serverLastPlayedInputSequence;

            var frame = GetFrame();
            StoreFrame(frame, state);

            return state;
        }

        public override void SetEntityState(U state, double timestamp)
        {
            base.SetEntityState(state, timestamp);

			var stateSequence = (SequenceNumber)(state.LastProcessedInputSequence);
            var frame = ReadFrame(state);

            if (IsOwner)
            {
                // With nothing to replay, the server state is applied directly.
                if (_inputBufferCount == 0)
                {
                    //Lets not overwrite input because we may need to replay inputs.
                    //We only overwrite this when there are no inputs we can replay.
                    //However, interpolation may not work!! Keep this in mind.
                    SetFrame(frame);

                    return;
                }

                //Scan sent inputs for the input that the server processed.
                int index = -1;
                // The search runs from newest to oldest because the acknowledged input is usually
                // recent.
                for (int i = _inputBufferCount - 1; i >= 0; i--)
                {
                    if (_inputBuffer[i].FrameNumber == stateSequence)
                    {
                        index = i;
                        break;
                    }
                }

                //Server state is too old. No inputs to replay.
                if (index == -1)
                    return;
                
                var desync = _inputBuffer[index];
                // On a mismatch the client snaps to the server state and re-simulates every later
                // input, storing the new states so the next comparison uses corrected values.
                if (CompareDesync(desync.State, frame))
                {
                    //Save for desync event
                    var prevState = GetFrame();
                    SetFrame(frame);
                    _inputBuffer[index].State = frame;

                    for (int i = index + 1; i < _inputBufferCount; i++)
                    {
                        //Apply all previous desync'ed state checks!
                        ProcessInputFrame(_inputBuffer[i].Input, ref _inputBuffer[i].Meta, _inputBuffer[i].DT, true);
                        _inputBuffer[i].State = GetFrame();
                    }

                    var correctState = _inputBuffer[_inputBufferCount - 1].State;
                    OnDesync(prevState, correctState);
                }

                return;
            }

            // The first state, or any state while interpolation is skipped, is applied at once. It
            // is still stored in history below.
            if (_historyBufferCount == 0 || SkipInterpolation)
            {
                SetFrame(frame);
            }

            // When the buffer is full, the oldest entry is shifted out so the 64 slots stay
            // ordered by time.
            if (_historyBufferCount == _historyBuffer.Length)
            {
                for (int i = 0; i < _historyBuffer.Length - 1; i++)
                {
                    _historyBuffer[i].State = _historyBuffer[i + 1].State;
                    _historyBuffer[i].Timestamp = _historyBuffer[i + 1].Timestamp;
                }
                _historyBuffer[_historyBufferCount - 1].Set(ref frame, ref timestamp);
            }
            else
            {
                _historyBuffer[_historyBufferCount].Set(ref frame, ref timestamp);
                _historyBufferCount += 1;
            }
        }

        public override void OnStart()
        {
            base.OnStart();

            _isProcessingInputQueue = true;
            
            _inputQueue = new Queue<StoredInputFrame>();
            _receivedInputSequence = (SequenceNumber)0;
            // The counter starts one step before zero, so an incoming input numbered 0 still
            // counts as newer.
            _receivedInputSequence.Decrement();

            _sentInputSequence = (SequenceNumber)0;
            _inputBufferCount = 0;
            _historyBufferCount = 0;
            _serverLastPlayedInputSequence = (SequenceNumber)(ushort)0;
            _isServerExtrapolatingInput = false;
            _isClientExtrapolatingInput = false;
            _isSimulatingCorrection = false;
            _serverInputExtrapolatedTime = 0.0f;
            _clientInputExtrapolatedTime = 0.0f;
            _inputSendTimer = 0.0f;
            DisableInputs = false;

            GameInstance.RegisterPawn(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            GameInstance.UnregisterPawn(this);
        }

        public override CloneType CloneEntity<CloneType>()
        {
            var c = base.CloneEntity<CloneType>();

            c.MaxInputBuffer = MaxInputBuffer;
            c.InputSendRate = InputSendRate;
            
            c.ServerInputBufferMin = ServerInputBufferMin;
            c.ServerInputBufferMax = ServerInputBufferMax;
            c.ServerInputExtrapolationTime = ServerInputExtrapolationTime;
            
            c.ClientInterpolationBackTime = ClientInterpolationBackTime;
            c.ClientInputExtrapolationTime = ClientInputExtrapolationTime;

            return c;
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // Without an owner there is no input source, so the entity neither simulates nor
            // records rewind history this tick.
            if (Owner == null)
            {
                Logger.LogWarning("PlayableEntity has no assigned owner: " + NetworkID.Value);
                return;
            }

            // An owner with no client, such as a server-side controller, is fed live input every
            // tick instead of using the queue.
            if (Owner.OwnerClient == null)
            {
                V meta = new V();
                ProcessInputFrame(Owner.GetInput(), ref meta, dt, false);
            }
            else
            {
                if (_isProcessingInputQueue)
                {
                    // If the queue is empty, the last input is repeated until
                    // ServerInputExtrapolationTime runs out. After that, processing pauses until
                    // ServerHandleInput refills the queue to ServerInputBufferMin.
                    if (_inputQueue.Count == 0)
                    {
                        _serverInputExtrapolatedTime += dt;
                        if (_serverInputExtrapolatedTime > ServerInputExtrapolationTime)
                        {
                            _serverInputExtrapolatedTime = 0.0f;
                            _isProcessingInputQueue = false;
                            _isServerExtrapolatingInput = false;
                        }
                        else if (!_isServerExtrapolatingInput)
                        {
                            _isServerExtrapolatingInput = true;
                            // The timer is reset to this tick's dt, which drops whatever had built
                            // up while not extrapolating.
                            _serverInputExtrapolatedTime = dt;
                        }
                    }
                    else if (_isServerExtrapolatingInput)
                    {
                        _serverInputExtrapolatedTime = 0.0f;
                        _isServerExtrapolatingInput = false;
                    }

                    if (_isProcessingInputQueue)
                    {
                        var retrieveInput = _isServerExtrapolatingInput ? _serverLastPlayedInput : _inputQueue.Dequeue();
                        if (_isServerExtrapolatingInput)
                            retrieveInput.FrameNumber.Increment();

                        _serverLastPlayedInput = retrieveInput;
                        _serverLastPlayedInputSequence = retrieveInput.FrameNumber;

                        ProcessInputFrame(retrieveInput.Input, ref retrieveInput.Meta, dt, false);
                        if (retrieveInput.Input.MoveLeft || retrieveInput.Input.MoveRight || retrieveInput.Input.MoveUp ||
                            retrieveInput.Input.MoveDown || retrieveInput.Input.Fire || retrieveInput.Input.IsSecondary ||
                            retrieveInput.Input.UsePerk)
                        {
                            Owner.TouchInputIdle();
                        }
                    }
                }
            }

            //Save the game state from this tick for lag compensation.
            StoredHistoryState state = new StoredHistoryState()
            {
                State = GetFrame(),
                Timestamp = Engine.NetworkTime
            };

            // One frame is stored per server tick, for lag-compensated hit checks. The newest 256
            // are kept and the oldest is shifted out.
            if (_rewindBufferCount == _rewindBuffer.Length)
            {
                for (int i = 0; i < _rewindBuffer.Length - 1; i ++)
                    _rewindBuffer[i] = _rewindBuffer[i + 1];
                _rewindBuffer[_rewindBufferCount - 1] = state;
            }
            else
            {
                _rewindBuffer[_rewindBufferCount] = state;
                _rewindBufferCount += 1;
            }
        }

        public override void OnClientUpdate(float dt)
        {
            base.OnClientUpdate(dt);

            //Remote players need to interpolate between states to be shown on screen.
            if (!IsOwner && !SkipInterpolation)
            {
                // Remote copies are drawn ClientInterpolationBackTime in the past so that two
                // states surround the target time.
                var targetPos = Engine.NetworkTime - ClientInterpolationBackTime;
                int startPos = 0;

                for (int i = 1; i < _historyBufferCount; i++)
                {
                    if (_historyBuffer[i].Timestamp >= targetPos)
                    {
                        startPos = i;
                        break;
                    }
                }

                // A startPos of 0 means no buffered state after index 0 has reached the target
                // time, so there is nothing to interpolate toward.
                if (startPos == 0)
                {
                    //We have no states to interpolate to (yet?)
                    _clientInputExtrapolatedTime += dt;
                    if (_clientInputExtrapolatedTime > ClientInputExtrapolationTime)
                    {
                        _isClientExtrapolatingInput = false;
                    }
                    else if (!_isClientExtrapolatingInput)
                    {
                        _isClientExtrapolatingInput = true;
                        _clientInputExtrapolatedTime = dt;
                    }
                }
                else
                {
                    var start = _historyBuffer[startPos - 1];
                    var end = _historyBuffer[startPos];
                    double period = start.Timestamp;
                    double duration = end.Timestamp - period;
                    // For example, states at 10.00 and 10.05 with a target of 10.02 give t = 0.4.
                    float t = (float)((targetPos - period) / duration);

                    var interpolatedState = InterpolateFrame(start.State, end.State, (float)duration, t);
                    // Returning from extrapolation is treated as a desync, so the snap from the
                    // extrapolated pose can be handled.
                    if (_clientInputExtrapolatedTime > 0.0f)
                    {
                        _clientInputExtrapolatedTime = 0.0f;
                        _isClientExtrapolatingInput = false;

                        var prevState = GetFrame();
                        OnDesync(prevState, interpolatedState);
                    }

                    SetFrame(interpolatedState);
                }

                if (_isClientExtrapolatingInput || _isSimulatingCorrection)
                {
                    ProcessClientExtrapolatedInput(dt);
                }
            }
        }

        protected virtual void ClientModifyInputFrame(ref PlayerInputState input)
        {

        }

        /// <summary>
        /// Rewind the character back to a specified networkTime.
        /// </summary>
        public bool Rewind(double toTime)
        {
            if (DisableRewinding)
                return true;

            // Only the first rewind before a Restore captures the live state, so repeated rewinds
            // still restore to the present.
            if (!_restoreState.HasValue)
                _restoreState = GetFrame();

            //This means there were no historical states available.
            //The caller shouldn't try to interpolate back in time
            //if we were unable to rewind.
            if (_rewindBufferCount == 0)
                return false;

            var time = toTime;

            int backPos = -1;
            for (int i = _rewindBufferCount - 1; i >= 0; i--)
            {
                if (_rewindBuffer[i].Timestamp <= time)
                {
                    backPos = i;
                    break;
                }
            }

            if (backPos == -1)
            {
                //These states are now too old to rewind to.
                return false;
            }

            SetFrame(_rewindBuffer[backPos].State);
            return true;
        }

        /// <summary>
        /// Restore the character from a previous rewind state.
        /// </summary>
        public void Restore()
        {
            if (DisableRewinding)
                return;

            if (!_restoreState.HasValue)
            {
                Logger.LogError("Failed to restore frame - no restore state was set! Did you mismatch calls to Rewind/Restore?");
                return;
            }

            SetFrame(_restoreState.Value);
            _restoreState = null;
        }

        protected abstract void ProcessInputFrame(PlayerInputState input, ref V meta, float dt, bool isReplay);

        public virtual void OnControlBegin(BasePlayerController controller)
        {

        }

        public virtual void OnControlEnd(BasePlayerController controller)
        {

        }

        /// <summary>
        /// Looks up stored per-input data for a sequence number. Returns false, with a default
        /// value, if that input is no longer buffered.
        /// </summary>
        public bool GetMeta(SequenceNumber frameNumber, out V meta)
        {
            meta = new V();

            int index = -1;
            for (int i = _inputBufferCount - 1; i >= 0; i--)
            {
                if (_inputBuffer[i].FrameNumber == frameNumber)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
                return false;

            var stateRef = _inputBuffer[index];
            meta = stateRef.Meta;
            return true;
        }

        public void StoreMeta(SequenceNumber frameNumber, V meta)
        {
            int index = -1;
            for (int i = _inputBufferCount - 1; i >= 0; i--)
            {
                if (_inputBuffer[i].FrameNumber == frameNumber)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
                return;

            var stateRef = _inputBuffer[index];
            stateRef.Meta = meta;
            _inputBuffer[index].Meta = stateRef.Meta;
        }

        /// <summary>
        /// Owner client entry point. It predicts the input locally, stores it for replay, and sends
        /// a batch at InputSendRate per second.
        /// </summary>
        public void ProcessInput(PlayerInputState input, float dt)
        {
            if (DisableInputs)
            {
                return;
            }

            if (Engine == null || Engine.ClientContext == null)
            {
                Logger.LogError("Engine or client context is null??");
                return;
            }

            if (Owner == null)
            {
                Logger.LogError("Character has no owner");
                return;
            }

            ClientModifyInputFrame(ref input);

            //Save the entire input frame for replay if desync occurs.
            StoredInputFrame inputFrame;
            inputFrame = new StoredInputFrame();
            inputFrame.Input = input;
            inputFrame.FrameNumber = _sentInputSequence;
            inputFrame.DT = dt;
            ProcessInputFrame(input, ref inputFrame.Meta, dt, false);
            inputFrame.State = GetFrame();

            _sentInputSequence.Increment();
            // The buffer keeps the newest 256 inputs. Older ones fall off, and server states for
            // them can no longer be matched.
            if (_inputBufferCount == _inputBuffer.Length)
            {
                for (int i = 0; i < _inputBuffer.Length - 1; i++)
                    _inputBuffer[i] = _inputBuffer[i + 1];
                _inputBuffer[_inputBufferCount - 1] = inputFrame;
            }
            else
            {
                _inputBuffer[_inputBufferCount] = inputFrame;
                _inputBufferCount += 1;
            }
            

            _inputSendTimer += dt;
            // At the default 30 per second, a batch is sent once the timer reaches about 0.033 s.
            if (_inputSendTimer >= 1.0f / InputSendRate)
            {
                _inputSendTimer = 0.0f;

                //Send all received inputs to the server.
                var messageWriter = Engine.ClientContext.BeginMessage((ushort)MessageSwitch.CELL_PLAYER_INPUT);

                // Only the newest MaxInputBuffer inputs are resent each time. Overlap with earlier
                // messages covers lost packets, and the server drops duplicates by sequence
                // number.
                int pushCount = MathUtils.Min(MaxInputBuffer, _inputBufferCount);
                int offset = _inputBufferCount - pushCount;

                messageWriter.WriteUInt16(Owner.PlayerID);
                // The count is sent minus one because the first input is always present and
                // written in full. The rest are deltas.
                messageWriter.WriteVarUInt16((ushort)(pushCount - 1));

                StoredInputFrame prev = _inputBuffer[offset];
                messageWriter.WriteUInt16((ushort)prev.FrameNumber);
                prev.Input.Serialize(messageWriter);

                for (int i = 1; i < pushCount; i++)
                {
                    var cur = _inputBuffer[i + offset];
                    cur.Input.SerializeDelta(prev.Input, messageWriter);
                    prev = cur;
                }

                Engine.ClientContext.EndMessage(messageWriter, Neon.Core.QoSChannel.Reliable);
            }
        }

        /// <summary>
        /// Reads one client input batch: a start sequence, one full input, then size deltas. The
        /// sequence numbers of later inputs are implied by their position.
        /// </summary>
        public void ServerHandleInput(DataReader reader)
        {
            ushort size = reader.ReadVarUInt16();

            //A client sends at most MaxInputBuffer inputs per message.
            if (size >= MaxInputBuffer)
            {
                Logger.LogWarning("PlayableEntity received too many inputs in one message: " + NetworkID.Value);
                return;
            }

            SequenceNumber inputSequence = (SequenceNumber)reader.ReadUInt16();
            PlayerInputState state;
            state = new PlayerInputState();
            state.Deserialize(reader);

            //Packets may arrive out of order or have duplicates.
            if (inputSequence > _receivedInputSequence)
            {
                _receivedInputSequence = inputSequence;
                _inputQueue.Enqueue(new StoredInputFrame() { Input = state, FrameNumber = inputSequence });
            }

            //Keep track of sequence number. It is not sent with input frame.
            for (int i = 0; i < size; i++)
            {
                PlayerInputState prev = state;
                state = new PlayerInputState();
                state.DeserializeDelta(prev, reader);

                inputSequence.Increment();
                if (inputSequence > _receivedInputSequence)
                {
                    _receivedInputSequence = inputSequence;
                    _inputQueue.Enqueue(new StoredInputFrame() { Input = state, FrameNumber = inputSequence });
                }
            }

            // If the queue backs up, the oldest inputs are discarded without being simulated to
            // bring latency back down. They still advance the acknowledged sequence.
            if (_inputQueue.Count >= ServerInputBufferMax)
            {
                while (_inputQueue.Count > MathUtils.Max(ServerInputBufferMin, 1))
                {
                    var processFrame = _inputQueue.Dequeue();
                    _serverLastPlayedInputSequence = processFrame.FrameNumber;

                    if (processFrame.Input.MoveLeft || processFrame.Input.MoveRight || processFrame.Input.MoveUp ||
                        processFrame.Input.MoveDown || processFrame.Input.Fire || processFrame.Input.IsSecondary ||
                        processFrame.Input.UsePerk)
                    {
                        Owner.TouchInputIdle();
                    }
                }
            }
            
            // With a minimum of 0 this always resumes processing, even while the queue is empty.
            if (_inputQueue.Count >= ServerInputBufferMin)
                _isProcessingInputQueue = true;
        }
    }
}
