/*
 * Extends the owned-entity snapshot with the sequence number of the last input the server
 * processed. The fields flow in inheritance order: position and angle, then OwnerID and IsOwner,
 * then LastProcessedInputSequence. That order holds in Serialize, in Deserialize and in both delta
 * forms. Objects come from a per-type pool through Get and Clone and go back through Dispose.
 */
using System;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
    /// <summary>
    /// This is the snapshot of a player-driven entity. It carries the sequence number of the last
    /// input the server ran, so the owner can replay the inputs after it.
    /// </summary>
    [Serializable]
    public class PlayableEntityNetState : ActorEntityNetState
    {
        /// <summary>
        /// Unsigned 16-bit, 0 to 65535; sent as a variable-length value in full snapshots and
        /// against prev in deltas.
        /// </summary>
        public ushort LastProcessedInputSequence;

        public PlayableEntityNetState() { }
        //-Clone-----------------------------------
        public PlayableEntityNetState CloneDirect()
        {
            // Every field of the whole class chain is copied by hand here, so a field added to a
            // base class must also be added here or clones will lose it.
            PlayableEntityNetState d = PlayableEntityNetState.Get();
            d._PosX = this._PosX;
            d._PosY = this._PosY;
            d._Angle = this._Angle;
            d.OwnerID = this.OwnerID;
            d.IsOwner = this.IsOwner;
            d.LastProcessedInputSequence = this.LastProcessedInputSequence;
            return d;
        }
        public override ISerializable Clone()
        {
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static new PlayableEntityNetState Get()
        {
            // Keeps pooled objects typed as PlayableEntityNetState; an object from
            // ActorEntityNetState.Get would fail the type check in the delta overrides and throw.
            return ObjectPool<PlayableEntityNetState>.Get();
        }
        public override void Dispose()
        {
            ObjectPool<PlayableEntityNetState>.Return(this);
        }
        //-Serialization---------------------------
        public override void Serialize(IDataWriter writer)
        {
            base.Serialize(writer);
            writer.WriteVarUInt16(this.LastProcessedInputSequence);
        }
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            this.LastProcessedInputSequence = reader.ReadVarUInt16();
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            // A null prev or one of another type throws.
            if (!(prev is PlayableEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((PlayableEntityNetState)prev, writer);
        }
        public void DeltaSerialize(PlayableEntityNetState prev, IDataWriter writer)
        {
            // Cast to ActorEntityNetState so the base typed overload runs, writing position,
            // angle, OwnerID and IsOwner before the sequence.
            base.DeltaSerialize((ActorEntityNetState)prev, writer);
            writer.WriteUInt16Delta(prev.LastProcessedInputSequence, this.LastProcessedInputSequence, true);
        }
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            // A null prev or one of another type throws.
            if (!(prev is PlayableEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((PlayableEntityNetState)prev, reader);
        }
        public void DeltaDeserialize(PlayableEntityNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((ActorEntityNetState)prev, reader);
            // Read last, matching where DeltaSerialize writes it.
            this.LastProcessedInputSequence = reader.ReadUInt16Delta(prev.LastProcessedInputSequence, true);
        }
    }
}
