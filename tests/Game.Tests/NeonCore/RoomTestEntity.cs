/*
 * A networked test entity whose only state is Value. GetEntityState takes the state object from
 * the base class and copies Value into it, and SetEntityState copies it back. RoomTestState writes
 * Value in full as a var-int, or as an Int32 delta against a previous state. Reset clears it for
 * pooling, and Clone copies it.
 */
using System;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Utils;

namespace Game.Tests.NeonCore
{
    /// <summary>
    /// A networked entity of the room test; its state carries Value.
    /// </summary>
    public sealed class RoomTestEntity : GameEntity<RoomTestEntity, RoomTestState>
    {
        public int Value;

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            // The base call supplies the state object for this client and case; only Value is
            // filled in here.
            StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);
            state.Value = Value;
            return state;
        }

        public override void SetEntityState(RoomTestState state, double timestamp)
        {
            Value = state.Value;
        }
    }

    public sealed class RoomTestState : ISerializable, IPoolable
    {
        public int Value;

        public bool IsPooled { get; set; }

        /// <summary>
        /// Clears Value so a reused pooled instance starts from zero.
        /// </summary>
        public void Reset() { Value = 0; }

        public void Serialize(IDataWriter writer) { writer.WriteVarInt32(Value); }

        public void Deserialize(DataReader reader) { Value = reader.ReadVarInt32(); }

        /// <summary>
        /// The previous state must be a RoomTestState. The true flag must match the one
        /// DeltaDeserialize passes.
        /// </summary>
        public void DeltaSerialize(ISerializable prev, IDataWriter writer) { writer.WriteInt32Delta(((RoomTestState)prev).Value, Value, true); }

        public void DeltaDeserialize(ISerializable prev, DataReader reader) { Value = reader.ReadInt32Delta(((RoomTestState)prev).Value, true); }

        /// <summary>
        /// Returns a new instance, so later changes to this one do not affect the copy.
        /// </summary>
        public ISerializable Clone() { return new RoomTestState { Value = Value }; }
    }
}
