/*
 * Builds per-tick world snapshots from live entities, compares them with an earlier base snapshot,
 * and writes and reads them. On the sending side, AddEntity and AddState fill two lists: the
 * entities that exist and the states sent for some of them. SerializeDelta uses GetCreatedEntities
 * and GetDestroyedEntities to write only how the entity list changed, and writes each state
 * against the base's state for the same ID where there is one. The Dummy methods repeat those
 * writes into a DataWriteMeasurer, so the bytes a state would add are known before it is added.
 * Deserialize rebuilds the entity list from the base plus those changes, then builds each state
 * from the entity table's template for its spawn ID.
 */
using System;
using System.Collections.Generic;
using Neon.Core.Entities;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Utils;

namespace Neon.Core.Snapshot
{
    /// <summary>
    /// The networked world at one tick: which entities exist (ID and spawn ID) and the states of
    /// some or all of them.
    ///
    /// Wire layout. Full: [false][header][false][state count][id, state]... with the header
    /// [sequence u16][timestamp double][entity count][id, spawn ID].... Delta against a base the
    /// receiver holds: [true][sequence][timestamp][created count][id, spawn ID]...[destroyed
    /// count][id]...[delta flag][state count] then per state its id and, with the delta flag,
    /// [has base state] and the state written against the base state or whole.
    /// </summary>
    public sealed class WorldSnapshot : IPoolable
    {
        /// <summary>
        /// One entry of the entity list. It holds the spawn ID because the receiver must know which
        /// template builds the entity's state. The fields are internal so this class can set them
        /// in object initializers while other code only reads them.
        /// </summary>
        public struct EntityInfo
        {
            internal NetworkEntityID _entityID;
            internal uint _spawnID;

            public NetworkEntityID EntityID { get { return _entityID; } }
            public uint SpawnID { get { return _spawnID; } }
        }

        /// <summary>
        /// Pairs a state with the entity ID it belongs to. The state is whatever GetState returned,
        /// or whatever Deserialize built.
        /// </summary>
        public struct EntityState
        {
            internal NetworkEntityID _entityID;
            internal ISerializable _state;

            public NetworkEntityID EntityID { get { return _entityID; } }
            public ISerializable State { get { return _state; } }
        }

        /// <summary>
        /// A state must belong to a listed ID, because Deserialize throws for any other. The
        /// reverse need not hold: AddEntity with addState false lists an entity without a state.
        /// </summary>
        private List<EntityInfo> _entityList = new List<EntityInfo>();
        private List<EntityState> _states = new List<EntityState>();

        /// <summary>
        /// Only the sequence is set here; the caller or Deserialize fills Timestamp and the lists.
        /// </summary>
        public static WorldSnapshot Get(SequenceNumber sequence)
        {
            WorldSnapshot snapshot = ObjectPool<WorldSnapshot>.Get();
            snapshot.Sequence = sequence;
            return snapshot;
        }

        public SequenceNumber Sequence { get; set; }

        /// <summary>
        /// Room time of the tick, in seconds.
        /// </summary>
        public double Timestamp { get; set; }

        public List<EntityInfo> EntityList { get { return _entityList; } }

        public List<EntityState> States { get { return _states; } }

        public bool IsPooled { get; set; }

        /// <summary>
        /// Clears the header and both lists, so a reused pooled instance starts empty.
        /// </summary>
        public void Reset()
        {
            Sequence = (SequenceNumber)0;
            Timestamp = 0;
            _entityList.Clear();
            _states.Clear();
        }

        /// <summary>
        /// Lists the entity, and with addState also its current state for client.
        /// </summary>
        public void AddEntity(INetworkedEntity entity, IServerClient client, bool addState, bool isInitialState)
        {
            _entityList.Add(new EntityInfo { _entityID = entity.NetworkID, _spawnID = entity.SpawnID });
            if (addState)
                AddState(entity, client, isInitialState);
        }

        public void AddState(INetworkedEntity entity, IServerClient client, bool isInitialState)
        {
            _states.Add(new EntityState { _entityID = entity.NetworkID, _state = entity.GetState(client, isInitialState) });
        }

        /// <summary>
        /// This is a linear search, so the created and destroyed comparisons cost the product of
        /// the two list lengths. The result is nullable, so a missing ID is not mistaken for a
        /// default entry with ID 0.
        /// </summary>
        public EntityInfo? FindInfoByNetworkID(NetworkEntityID entityID)
        {
            for (int i = 0; i < _entityList.Count; i++)
            {
                if (_entityList[i]._entityID == entityID) { return _entityList[i]; }
            }
            return null;
        }

        /// <summary>
        /// Returns the first matching state. It returns null both when the entity is listed without
        /// a state and when it is not listed at all.
        /// </summary>
        public ISerializable FindState(NetworkEntityID entityID)
        {
            for (int i = 0; i < _states.Count; i++)
            {
                if (_states[i]._entityID == entityID) { return _states[i]._state; }
            }
            return null;
        }

        /// <summary>
        /// Entities listed here but not in baseSnapshot.
        /// </summary>
        public void GetCreatedEntities(WorldSnapshot baseSnapshot, List<EntityInfo> output)
        {
            // Example: base lists IDs 1, 2, 3 and this snapshot lists 2, 3, 4; created gets 4 and
            // GetDestroyedEntities gets 1. Results are appended to output, which is not cleared
            // first.
            for (int i = 0; i < _entityList.Count; i++)
            {
                if (!baseSnapshot.FindInfoByNetworkID(_entityList[i]._entityID).HasValue)
                    output.Add(_entityList[i]);
            }
        }

        /// <summary>
        /// Entities listed in baseSnapshot but not here.
        /// </summary>
        public void GetDestroyedEntities(WorldSnapshot baseSnapshot, List<NetworkEntityID> output)
        {
            for (int i = 0; i < baseSnapshot._entityList.Count; i++)
            {
                if (!FindInfoByNetworkID(baseSnapshot._entityList[i]._entityID).HasValue)
                    output.Add(baseSnapshot._entityList[i]._entityID);
            }
        }

        #region Serialization
        public void SerializeHeader(IDataWriter writer)
        {
            // The sequence is cut to 16 bits, matching the ReadUInt16 in Deserialize.
            writer.WriteUInt16((ushort)Sequence);
            writer.WriteDouble(Timestamp);
            // Counts and IDs are written as variable-length integers, so small values take fewer
            // bytes.
            writer.WriteVarInt32(_entityList.Count);
            for (int i = 0; i < _entityList.Count; i++)
            {
                writer.WriteVarUInt32(_entityList[i]._entityID.Value);
                writer.WriteVarUInt32(_entityList[i]._spawnID);
            }
        }

        /// <summary>
        /// The header as the change from baseSnapshot's entity list; sorted writes the changes in
        /// ID order.
        /// </summary>
        public void SerializeDeltaHeader(WorldSnapshot baseSnapshot, IDataWriter writer, bool sorted)
        {
            // New lists are allocated on every delta header write.
            List<EntityInfo> created = new List<EntityInfo>();
            List<NetworkEntityID> destroyed = new List<NetworkEntityID>();
            GetCreatedEntities(baseSnapshot, created);
            GetDestroyedEntities(baseSnapshot, destroyed);
            // Deserialize puts created entries after the surviving base entries, in the order they
            // are read. Sorting therefore changes the order of the rebuilt list but not its
            // content.
            if (sorted)
            {
                created.Sort((a, b) => a._entityID.Value.CompareTo(b._entityID.Value));
                destroyed.Sort((a, b) => a.Value.CompareTo(b.Value));
            }

            writer.WriteUInt16((ushort)Sequence);
            writer.WriteDouble(Timestamp);
            writer.WriteVarInt32(created.Count);
            for (int i = 0; i < created.Count; i++)
            {
                writer.WriteVarUInt32(created[i]._entityID.Value);
                writer.WriteVarUInt32(created[i]._spawnID);
            }
            writer.WriteVarInt32(destroyed.Count);
            for (int i = 0; i < destroyed.Count; i++)
            {
                writer.WriteVarUInt32(destroyed[i].Value);
            }
        }

        public void Serialize(IDataWriter writer)
        {
            // The first false marks a full header. The second tells Deserialize that no state
            // carries a has-base flag.
            writer.WriteBool(false);
            SerializeHeader(writer);
            writer.WriteBool(false);
            writer.WriteVarInt32(_states.Count);
            for (int i = 0; i < _states.Count; i++)
            {
                writer.WriteVarUInt32(_states[i]._entityID.Value);
                _states[i]._state.Serialize(writer);
            }
        }

        /// <summary>
        /// Writes this snapshot against baseSnapshot; with delta, each state is also written
        /// against its state in baseSnapshot where there is one.
        /// </summary>
        public void SerializeDelta(WorldSnapshot baseSnapshot, IDataWriter writer, bool delta, bool sorted)
        {
            writer.WriteBool(true);
            SerializeDeltaHeader(baseSnapshot, writer, sorted);
            // With delta false, every state is written whole and without a has-base flag, as in
            // Serialize; the entity list is still sent as changes from the base.
            writer.WriteBool(delta);
            writer.WriteVarInt32(_states.Count);
            for (int i = 0; i < _states.Count; i++)
            {
                writer.WriteVarUInt32(_states[i]._entityID.Value);
                // A state with no match in the base, such as a new entity or one the base listed
                // without a state, gets a false flag and is written whole.
                if (delta)
                    WriteStateAgainst(_states[i]._state, baseSnapshot.FindState(_states[i]._entityID), writer);
                else
                    _states[i]._state.Serialize(writer);
            }
        }

        /// <summary>
        /// Writes to the measurer what adding entity's state would add to Serialize.
        /// </summary>
        public void DummySerializeState(INetworkedEntity entity, IServerClient client, DataWriteMeasurer measurer)
        {
            // The state is always asked for as an initial state, because Serialize writes every
            // state whole.
            ISerializable state = entity.GetState(client, true);
            measurer.WriteVarUInt32(entity.NetworkID.Value);
            state.Serialize(measurer);
            (state as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Writes to the measurer what adding entity's state would add to SerializeDelta against
        /// baseSnapshot, whose state for the entity is prevState (or null).
        /// </summary>
        public void DummySerializeDeltaState(INetworkedEntity entity, ISerializable prevState, IServerClient client, WorldSnapshot baseSnapshot, DataWriteMeasurer measurer)
        {
            // The state is asked for as initial only when there is no previous state to write
            // against. Afterwards it is disposed if it is IDisposable, since the measurer keeps no
            // reference to it.
            ISerializable state = entity.GetState(client, prevState == null);
            measurer.WriteVarUInt32(entity.NetworkID.Value);
            WriteStateAgainst(state, prevState, measurer);
            (state as IDisposable)?.Dispose();
        }

        /// <summary>
        /// SerializeDelta and DummySerializeDeltaState both use this, so the measured bytes match
        /// the real write. The has-base flag it writes is read back only when the snapshot's delta
        /// flag is set.
        /// </summary>
        private static void WriteStateAgainst(ISerializable state, ISerializable prevState, IDataWriter writer)
        {
            writer.WriteBool(prevState != null);
            if (prevState != null)
                state.DeltaSerialize(prevState, writer);
            else
                state.Serialize(writer);
        }

        /// <summary>
        /// Reads a snapshot written by Serialize or SerializeDelta. A delta needs the base it was
        /// written against; states are made by the templates of table.
        /// </summary>
        public static WorldSnapshot Deserialize(DataReader reader, WorldSnapshot baseSnapshot, EntityTable table)
        {
            bool isDeltaHeader = reader.ReadBool();
            // A full snapshot can be read with a null base. It cannot carry delta states either,
            // because Serialize writes the delta flag as false.
            if (isDeltaHeader && baseSnapshot == null) { throw new InvalidOperationException("A delta snapshot needs its base snapshot"); }

            // The result comes from the pool, like snapshots made by the sender.
            WorldSnapshot snapshot = Get((SequenceNumber)reader.ReadUInt16());
            snapshot.Timestamp = reader.ReadDouble();

            if (!isDeltaHeader)
            {
                int count = reader.ReadVarInt32();
                for (int i = 0; i < count; i++)
                {
                    var id = new NetworkEntityID(reader.ReadVarUInt32());
                    snapshot._entityList.Add(new EntityInfo { _entityID = id, _spawnID = reader.ReadVarUInt32() });
                }
            }
            else
            {
                int createdCount = reader.ReadVarInt32();
                List<EntityInfo> created = new List<EntityInfo>(createdCount);
                for (int i = 0; i < createdCount; i++)
                {
                    var id = new NetworkEntityID(reader.ReadVarUInt32());
                    created.Add(new EntityInfo { _entityID = id, _spawnID = reader.ReadVarUInt32() });
                }
                int destroyedCount = reader.ReadVarInt32();
                HashSet<uint> destroyed = new HashSet<uint>();
                for (int i = 0; i < destroyedCount; i++)
                {
                    destroyed.Add(reader.ReadVarUInt32());
                }

                // Example: base [1, 2, 3], destroyed {1}, created [4] rebuilds [2, 3, 4]. A
                // destroyed ID that the base does not list is ignored.
                for (int i = 0; i < baseSnapshot._entityList.Count; i++)
                {
                    if (!destroyed.Contains(baseSnapshot._entityList[i]._entityID.Value))
                        snapshot._entityList.Add(baseSnapshot._entityList[i]);
                }
                snapshot._entityList.AddRange(created);
            }

            bool deltaStates = reader.ReadBool();
            int stateCount = reader.ReadVarInt32();
            for (int i = 0; i < stateCount; i++)
            {
                var id = new NetworkEntityID(reader.ReadVarUInt32());
                EntityInfo? info = snapshot.FindInfoByNetworkID(id);
                if (!info.HasValue) { throw new InvalidOperationException("Snapshot state for entity " + id + " that the snapshot does not list"); }

                // A spawn ID is an index into the manifest, so both sides must load the same
                // manifest in the same order.
                INetworkedEntity template = table.FindBySpawnID(info.Value._spawnID);
                if (template == null) { throw new InvalidOperationException("Snapshot entity " + id + " has unknown spawn ID " + info.Value._spawnID); }

                ISerializable state = template.CreateState();
                // Because of the short-circuit, the has-base flag is read only when the delta flag
                // is set, which matches what the writers emit.
                bool hasPrev = deltaStates && reader.ReadBool();
                if (hasPrev)
                {
                    // The base passed in must be the snapshot the sender wrote against. Otherwise
                    // prev is missing and this throws, or it is a different state and the delta is
                    // read against the wrong values.
                    ISerializable prev = baseSnapshot.FindState(id);
                    if (prev == null) { throw new InvalidOperationException("Snapshot state for entity " + id + " is a delta against a state the base does not hold"); }
                    state.DeltaDeserialize(prev, reader);
                }
                else
                {
                    state.Deserialize(reader);
                }
                // States are kept in the order they were read, each paired with its ID.
                snapshot._states.Add(new EntityState { _entityID = id, _state = state });
            }

            return snapshot;
        }
        #endregion
    }
}
