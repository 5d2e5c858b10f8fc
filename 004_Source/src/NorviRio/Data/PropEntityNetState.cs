using System;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
    /// <summary>
    /// This is the snapshot of an entity with a position and angle. Both are sent as fixed-point
    /// integers so that deltas between snapshots stay small and exact.
    /// </summary>
    [Serializable]
    public class PropEntityNetState : LogicalEntityNetState
    {
        public float PosX
        {
            // Position is stored as an int at 1000x. For example, 12.345 is kept as 12345.
            get { return MathUtils.DecodeFloat(this._PosX, 0.001f); }
            set { this._PosX = MathUtils.EncodeFloat(value, 0.001f); }
        }
        public float PosY
        {
            get { return MathUtils.DecodeFloat(this._PosY, 0.001f); }
            set { this._PosY = MathUtils.EncodeFloat(value, 0.001f); }
        }
        public float Angle
        {
            // The angle, in degrees, is stored at 100x. For example, 90.5 is kept as 9050.
            get { return MathUtils.DecodeFloat(this._Angle, 0.01f); }
            set { this._Angle = MathUtils.EncodeFloat(value, 0.01f); }
        }
        /// <summary>
        /// Fixed-point backing fields; the float properties convert on access.
        /// </summary>
        protected int _PosX;
        protected int _PosY;
        protected int _Angle;

        public PropEntityNetState() { }
        //-Clone-----------------------------------
        public PropEntityNetState CloneDirect()
        {
            PropEntityNetState d = PropEntityNetState.Get();
            d._PosX = this._PosX;
            d._PosY = this._PosY;
            d._Angle = this._Angle;
            return d;
        }
        public override ISerializable Clone()
        {
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static new PropEntityNetState Get()
        {
            return ObjectPool<PropEntityNetState>.Get();
        }
        public override void Dispose()
        {
            ObjectPool<PropEntityNetState>.Return(this);
        }
        //-Serialization---------------------------
        public override void Serialize(IDataWriter writer)
        {
            base.Serialize(writer);
            writer.WriteVarInt32(this._PosX);
            writer.WriteVarInt32(this._PosY);
            writer.WriteVarInt32(this._Angle);
        }
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            this._PosX = reader.ReadVarInt32();
            this._PosY = reader.ReadVarInt32();
            this._Angle = reader.ReadVarInt32();
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            // A null prev or one of another type throws.
            if (!(prev is PropEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((PropEntityNetState)prev, writer);
        }
        public void DeltaSerialize(PropEntityNetState prev, IDataWriter writer)
        {
            base.DeltaSerialize((LogicalEntityNetState)prev, writer);
            writer.WriteInt32Delta(prev._PosX, this._PosX, true);
            writer.WriteInt32Delta(prev._PosY, this._PosY, true);
            writer.WriteInt32Delta(prev._Angle, this._Angle, true);
        }
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            // A null prev or one of another type throws.
            if (!(prev is PropEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((PropEntityNetState)prev, reader);
        }
        public void DeltaDeserialize(PropEntityNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((LogicalEntityNetState)prev, reader);
            this._PosX = reader.ReadInt32Delta(prev._PosX, true);
            this._PosY = reader.ReadInt32Delta(prev._PosY, true);
            this._Angle = reader.ReadInt32Delta(prev._Angle, true);
        }
    }
}
