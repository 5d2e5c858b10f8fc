/*
 * A pooled network snapshot of a sentry or drone robot: its base actor fields plus a visual ID,
 * health, a shot counter and a destroyed flag. It can copy itself and write or read either the
 * full state or a delta against an earlier snapshot. Writers and readers must use the same field
 * order: base fields first, then VisualID, Health, ShotSequence and Destroyed. Adding a field
 * means adding it to CloneDirect and to all four serialization methods in that same position.
 */
using System;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
    /// <summary>
    /// This is the snapshot of a sentry or drone robot. A change of ShotSequence tells clients
    /// that the robot fired.
    /// </summary>
    [Serializable]
    public class SentryRobotNetState : ActorEntityNetState
    {
        public byte VisualID;
        public byte Health;
        /// <summary>
        /// As a byte it holds 0 to 255, so clients can only compare it with the last value they
        /// saw, not read it as a total count of shots.
        /// </summary>
        public byte ShotSequence;
        public bool Destroyed;

        public SentryRobotNetState() { }
        //-Clone-----------------------------------
        public SentryRobotNetState CloneDirect()
        {
            // The copy comes from the pool, so whoever takes it hands it back with Dispose. Every
            // field, including the base class's, is copied by hand, so a field left out here would
            // keep whatever value the pooled object already held.
            SentryRobotNetState d = SentryRobotNetState.Get();
            d._PosX = this._PosX;
            d._PosY = this._PosY;
            d._Angle = this._Angle;
            d.OwnerID = this.OwnerID;
            d.IsOwner = this.IsOwner;
            d.VisualID = this.VisualID;
            d.Health = this.Health;
            d.ShotSequence = this.ShotSequence;
            d.Destroyed = this.Destroyed;
            return d;
        }
        public override ISerializable Clone()
        {
            // Callers that only know ISerializable get the same pooled, fully copied object as
            // CloneDirect.
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static new SentryRobotNetState Get()
        {
            // The `new` hides the base Get, so this type is taken from its own pool and never from
            // the base class's pool.
            return ObjectPool<SentryRobotNetState>.Get();
        }
        public override void Dispose()
        {
            // After this call the object belongs to the pool again, and it must not be read or
            // written through any reference still held to it.
            ObjectPool<SentryRobotNetState>.Return(this);
        }
        //-Serialization---------------------------
        public override void Serialize(IDataWriter writer)
        {
            // Deserialize reads back in exactly this order; moving one write without the matching
            // read shifts every later field.
            base.Serialize(writer);
            writer.WriteByte(this.VisualID);
            writer.WriteByte(this.Health);
            writer.WriteByte(this.ShotSequence);
            writer.WriteBool(this.Destroyed);
        }
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            this.VisualID = reader.ReadByte();
            this.Health = reader.ReadByte();
            this.ShotSequence = reader.ReadByte();
            this.Destroyed = reader.ReadBool();
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            // A null prev or one of another type throws.
            if (!(prev is SentryRobotNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((SentryRobotNetState)prev, writer);
        }
        public void DeltaSerialize(SentryRobotNetState prev, IDataWriter writer)
        {
            // Each byte is written against prev's value, and DeltaDeserialize rebuilds it from the
            // same prev. Both ends must therefore hold the identical previous snapshot, or every
            // value decodes wrong.
            base.DeltaSerialize((ActorEntityNetState)prev, writer);
            writer.WriteByteDelta(prev.VisualID, this.VisualID);
            writer.WriteByteDelta(prev.Health, this.Health);
            writer.WriteByteDelta(prev.ShotSequence, this.ShotSequence);
            // Destroyed is written as a plain bool even in a delta, and the reader reads it the
            // same way.
            writer.WriteBool(this.Destroyed);
        }
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            // A null prev or one of another type throws.
            if (!(prev is SentryRobotNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((SentryRobotNetState)prev, reader);
        }
        public void DeltaDeserialize(SentryRobotNetState prev, DataReader reader)
        {
            // The base fields come first here too, mirroring the order DeltaSerialize writes them.
            base.DeltaDeserialize((ActorEntityNetState)prev, reader);
            this.VisualID = reader.ReadByteDelta(prev.VisualID);
            this.Health = reader.ReadByteDelta(prev.Health);
            this.ShotSequence = reader.ReadByteDelta(prev.ShotSequence);
            this.Destroyed = reader.ReadBool();
        }
    }
}
