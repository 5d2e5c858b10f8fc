/*
 * Holds the network snapshot of a bomb capture point: the position and angle from
 * PropEntityNetState plus a team number. Objects are pooled per type, with Get and Clone taking
 * from the pool and Dispose returning to it. Team comes after the base fields in both full and
 * delta form, and readers must read it in the same order.
 */
using System;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
    /// <summary>
    /// This is the snapshot of a bomb capture point: the team that holds it.
    /// </summary>
    [Serializable]
    public class BombCapturePointNetState : PropEntityNetState
    {
        /// <summary>
        /// Written as a variable-length unsigned 32-bit value; in deltas it is encoded against the
        /// previous snapshot's Team.
        /// </summary>
        public uint Team;

        public BombCapturePointNetState() { }
        //-Clone-----------------------------------
        public BombCapturePointNetState CloneDirect()
        {
            BombCapturePointNetState d = BombCapturePointNetState.Get();
            d._PosX = this._PosX;
            d._PosY = this._PosY;
            d._Angle = this._Angle;
            d.Team = this.Team;
            return d;
        }
        public override ISerializable Clone()
        {
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static new BombCapturePointNetState Get()
        {
            return ObjectPool<BombCapturePointNetState>.Get();
        }
        public override void Dispose()
        {
            // After this call a later Get may hand the object out again, so callers must drop
            // their reference.
            ObjectPool<BombCapturePointNetState>.Return(this);
        }
        //-Serialization---------------------------
        public override void Serialize(IDataWriter writer)
        {
            base.Serialize(writer);
            writer.WriteVarUInt32(this.Team);
        }
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            this.Team = reader.ReadVarUInt32();
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            // A null prev or one of another type throws.
            if (!(prev is BombCapturePointNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((BombCapturePointNetState)prev, writer);
        }
        public void DeltaSerialize(BombCapturePointNetState prev, IDataWriter writer)
        {
            // The cast to PropEntityNetState selects the base typed overload, which writes the
            // position and angle deltas before Team.
            base.DeltaSerialize((PropEntityNetState)prev, writer);
            writer.WriteUInt32Delta(prev.Team, this.Team, true);
        }
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            // A null prev or one of another type throws.
            if (!(prev is BombCapturePointNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((BombCapturePointNetState)prev, reader);
        }
        public void DeltaDeserialize(BombCapturePointNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((PropEntityNetState)prev, reader);
            // Reads Team after the base fields and against the same prev the writer used,
            // mirroring DeltaSerialize.
            this.Team = reader.ReadUInt32Delta(prev.Team, true);
        }
    }
}
