/*
 * Carries the network snapshot of an owned entity: the position and angle from PropEntityNetState
 * plus the owner's ID and an ownership flag. Objects are pooled per type, so Get and Clone take
 * one from the pool and Dispose gives it back. Both full and delta forms write the base fields
 * first and then OwnerID and IsOwner, and the readers must read them in that order.
 */
using System;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
    /// <summary>
    /// This is the snapshot of an entity owned by a player. IsOwner is set per receiving client,
    /// so each client learns whether the entity is its own.
    /// </summary>
    [Serializable]
    public class ActorEntityNetState : PropEntityNetState
    {
        /// <summary>
        /// Unsigned 16-bit, so 0 to 65535, written as a variable-length value.
        /// </summary>
        public ushort OwnerID;
        public bool IsOwner;

        public ActorEntityNetState() { }
        //-Clone-----------------------------------
        public ActorEntityNetState CloneDirect()
        {
            // The clone comes from the pool, so its holder must release it with Dispose like any
            // other pooled state.
            ActorEntityNetState d = ActorEntityNetState.Get();
            d._PosX = this._PosX;
            d._PosY = this._PosY;
            d._Angle = this._Angle;
            d.OwnerID = this.OwnerID;
            d.IsOwner = this.IsOwner;
            return d;
        }
        public override ISerializable Clone()
        {
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static new ActorEntityNetState Get()
        {
            // The new Get draws from this exact type's pool; the base Get would return a
            // PropEntityNetState, and the type checks in the delta overrides would then throw.
            return ObjectPool<ActorEntityNetState>.Get();
        }
        public override void Dispose()
        {
            ObjectPool<ActorEntityNetState>.Return(this);
        }
        //-Serialization---------------------------
        public override void Serialize(IDataWriter writer)
        {
            base.Serialize(writer);
            writer.WriteVarUInt16(this.OwnerID);
            writer.WriteBool(this.IsOwner);
        }
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            this.OwnerID = reader.ReadVarUInt16();
            this.IsOwner = reader.ReadBool();
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            // A null prev or one of another type throws.
            if (!(prev is ActorEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((ActorEntityNetState)prev, writer);
        }
        public void DeltaSerialize(ActorEntityNetState prev, IDataWriter writer)
        {
            // Casting prev to PropEntityNetState picks the base class's typed overload, so the
            // position and angle deltas are written before the fields added here.
            base.DeltaSerialize((PropEntityNetState)prev, writer);
            writer.WriteUInt16Delta(prev.OwnerID, this.OwnerID, true);
            writer.WriteBool(this.IsOwner);
        }
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            // A null prev or one of another type throws.
            if (!(prev is ActorEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((ActorEntityNetState)prev, reader);
        }
        public void DeltaDeserialize(ActorEntityNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((PropEntityNetState)prev, reader);
            // Must read in the same order DeltaSerialize wrote and against the same prev the
            // sender used, or the decoded values are wrong.
            this.OwnerID = reader.ReadUInt16Delta(prev.OwnerID, true);
            this.IsOwner = reader.ReadBool();
        }
    }
}
