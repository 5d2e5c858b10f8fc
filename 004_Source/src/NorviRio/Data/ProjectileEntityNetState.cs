/*
 * Holds the network snapshot of a projectile: the inherited position and angle plus velocity, fire
 * time, weapon ID, spin, shooter and stuck state. Full and delta serialization both write the base
 * fields and then these fields in one fixed order, and the readers mirror that order exactly. In
 * deltas, the integer fields and FireTime are coded against the previous snapshot, while the
 * velocities, SpinTwist and every bool are written whole. Objects are pooled per type through Get,
 * Clone and Dispose.
 */
using System;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
    /// <summary>
    /// This is a projectile snapshot. Projectiles are simulated on each end, so it carries the start
    /// of the flight (position, velocity, fire time) rather than the current position.
    /// </summary>
    [Serializable]
    public class ProjectileEntityNetState : PropEntityNetState
    {
        /// <summary>
        /// VelX and VelY are raw floats, not fixed-point ints like the position, and go through
        /// WriteSingle in both full and delta form.
        /// </summary>
        public float VelX;
        public float VelY;
        public bool WasFiredByCharacter;
        public bool IsFragment;
        /// <summary>
        /// InstigatorID is written and read whatever HasInstigator holds, so the layout of the
        /// record never changes.
        /// </summary>
        public bool HasInstigator;
        public ushort InstigatorID;
        public bool IsOwner;
        public bool IsWallStuck;
        /// <summary>
        /// A byte, so it holds 0 to 255.
        /// </summary>
        public byte ShotSequence;
        /// <summary>
        /// The only double in these snapshots, sent with WriteDouble in full form and
        /// WriteDoubleDelta in deltas.
        /// </summary>
        public double FireTime;
        /// <summary>
        /// A ushort here, 0 to 65535, while PlayerControllerNetState keeps its WeaponID as an int.
        /// </summary>
        public ushort WeaponID;
        public float SpinTwist;
        /// <summary>
        /// As with InstigatorID, StuckToID is always written and read, whatever IsStuck holds.
        /// </summary>
        public bool IsStuck;
        public uint StuckToID;

        public ProjectileEntityNetState() { }
        //-Clone-----------------------------------
        public ProjectileEntityNetState CloneDirect()
        {
            // Pooled copy of every field here plus the three inherited fixed-point fields; the
            // caller releases it with Dispose.
            ProjectileEntityNetState d = ProjectileEntityNetState.Get();
            d._PosX = this._PosX;
            d._PosY = this._PosY;
            d._Angle = this._Angle;
            d.VelX = this.VelX;
            d.VelY = this.VelY;
            d.WasFiredByCharacter = this.WasFiredByCharacter;
            d.IsFragment = this.IsFragment;
            d.HasInstigator = this.HasInstigator;
            d.InstigatorID = this.InstigatorID;
            d.IsOwner = this.IsOwner;
            d.IsWallStuck = this.IsWallStuck;
            d.ShotSequence = this.ShotSequence;
            d.FireTime = this.FireTime;
            d.WeaponID = this.WeaponID;
            d.SpinTwist = this.SpinTwist;
            d.IsStuck = this.IsStuck;
            d.StuckToID = this.StuckToID;
            return d;
        }
        public override ISerializable Clone()
        {
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static new ProjectileEntityNetState Get()
        {
            // The new Get draws from this type's pool, so the type checks in the delta overrides
            // accept the objects it returns.
            return ObjectPool<ProjectileEntityNetState>.Get();
        }
        public override void Dispose()
        {
            // The object may be handed out again by a later Get, so no reference to it should
            // outlive this call.
            ObjectPool<ProjectileEntityNetState>.Return(this);
        }
        //-Serialization---------------------------
        public override void Serialize(IDataWriter writer)
        {
            // Base fields first; the order below must match Deserialize field for field.
            base.Serialize(writer);
            writer.WriteSingle(this.VelX);
            writer.WriteSingle(this.VelY);
            writer.WriteBool(this.WasFiredByCharacter);
            writer.WriteBool(this.IsFragment);
            writer.WriteBool(this.HasInstigator);
            writer.WriteVarUInt16(this.InstigatorID);
            writer.WriteBool(this.IsOwner);
            writer.WriteBool(this.IsWallStuck);
            writer.WriteByte(this.ShotSequence);
            writer.WriteDouble(this.FireTime);
            writer.WriteVarUInt16(this.WeaponID);
            writer.WriteSingle(this.SpinTwist);
            writer.WriteBool(this.IsStuck);
            writer.WriteVarUInt32(this.StuckToID);
        }
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            this.VelX = reader.ReadSingle();
            this.VelY = reader.ReadSingle();
            this.WasFiredByCharacter = reader.ReadBool();
            this.IsFragment = reader.ReadBool();
            this.HasInstigator = reader.ReadBool();
            this.InstigatorID = reader.ReadVarUInt16();
            this.IsOwner = reader.ReadBool();
            this.IsWallStuck = reader.ReadBool();
            this.ShotSequence = reader.ReadByte();
            this.FireTime = reader.ReadDouble();
            this.WeaponID = reader.ReadVarUInt16();
            this.SpinTwist = reader.ReadSingle();
            this.IsStuck = reader.ReadBool();
            this.StuckToID = reader.ReadVarUInt32();
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            // A null prev or one of another type throws.
            if (!(prev is ProjectileEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((ProjectileEntityNetState)prev, writer);
        }
        public void DeltaSerialize(ProjectileEntityNetState prev, IDataWriter writer)
        {
            // The cast picks PropEntityNetState's typed overload, which writes the position and
            // angle deltas first.
            base.DeltaSerialize((PropEntityNetState)prev, writer);
            writer.WriteSingle(this.VelX);
            writer.WriteSingle(this.VelY);
            writer.WriteBool(this.WasFiredByCharacter);
            writer.WriteBool(this.IsFragment);
            writer.WriteBool(this.HasInstigator);
            writer.WriteUInt16Delta(prev.InstigatorID, this.InstigatorID, true);
            writer.WriteBool(this.IsOwner);
            writer.WriteBool(this.IsWallStuck);
            writer.WriteByteDelta(prev.ShotSequence, this.ShotSequence);
            // FireTime is coded against prev, unlike the floats around it, which are written
            // whole.
            writer.WriteDoubleDelta(prev.FireTime, this.FireTime);
            writer.WriteUInt16Delta(prev.WeaponID, this.WeaponID, true);
            writer.WriteSingle(this.SpinTwist);
            writer.WriteBool(this.IsStuck);
            writer.WriteUInt32Delta(prev.StuckToID, this.StuckToID, true);
        }
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            // A null prev or one of another type throws.
            if (!(prev is ProjectileEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((ProjectileEntityNetState)prev, reader);
        }
        public void DeltaDeserialize(ProjectileEntityNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((PropEntityNetState)prev, reader);
            // These reads mirror DeltaSerialize one for one against the same prev; an extra or
            // missing read here misaligns every later field.
            this.VelX = reader.ReadSingle();
            this.VelY = reader.ReadSingle();
            this.WasFiredByCharacter = reader.ReadBool();
            this.IsFragment = reader.ReadBool();
            this.HasInstigator = reader.ReadBool();
            this.InstigatorID = reader.ReadUInt16Delta(prev.InstigatorID, true);
            this.IsOwner = reader.ReadBool();
            this.IsWallStuck = reader.ReadBool();
            this.ShotSequence = reader.ReadByteDelta(prev.ShotSequence);
            this.FireTime = reader.ReadDoubleDelta(prev.FireTime);
            this.WeaponID = reader.ReadUInt16Delta(prev.WeaponID, true);
            this.SpinTwist = reader.ReadSingle();
            this.IsStuck = reader.ReadBool();
            // StuckToID ends the record in every form; a new field goes after it in all four
            // serialization methods and in CloneDirect.
            this.StuckToID = reader.ReadUInt32Delta(prev.StuckToID, true);
        }
    }
}
