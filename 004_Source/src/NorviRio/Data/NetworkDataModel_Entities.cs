/*
 * Defines pooled network snapshots for a logical entity, a character, the game mode and a pickup.
 * Each snapshot can write itself to a stream in full, or as a delta against an earlier snapshot of
 * the same type. In Serialize, Deserialize and the delta pair, each subclass first chains to its
 * base and then appends its own fields, so the reader must consume fields in exactly the order the
 * writer emitted them. Fractional values are held as scaled integers behind float properties and
 * travel as integers. Optional blocks are gated by flags that both sides test the same way; when
 * the previous snapshot lacked the block, full values are sent instead of deltas.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
    /// <summary>
    /// Root of the snapshot hierarchy in this file. It holds no wire data of its own, so its
    /// serialize and delta methods write and read nothing and serve only as the start of each
    /// subclass chain.
    /// </summary>
    [Serializable]
    public class LogicalEntityNetState : ISerializable, IPoolable, IDisposable
    {
        public LogicalEntityNetState() { }
        //-Poolable--------------------------------
        public bool IsPooled { get; set; }
        //-Clone-----------------------------------
        public LogicalEntityNetState CloneDirect()
        {
            // There are no fields to copy, so the clone is simply a fresh instance from the pool;
            // the receiver must dispose it later so it goes back.
            LogicalEntityNetState d = LogicalEntityNetState.Get();
            return d;
        }

        /// <summary>
        /// Virtual entry point reached through ISerializable. Each subclass overrides it to call
        /// its own CloneDirect, so the clone has the runtime type of the source.
        /// </summary>
        public virtual ISerializable Clone()
        {
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static LogicalEntityNetState Get()
        {
            // Takes an instance from the pool for exactly this type. Each subclass hides this with
            // its own static Get, so each type draws from its own pool.
            return ObjectPool<LogicalEntityNetState>.Get();
        }
        /// <summary>
        /// Empty, so a reset leaves every field as it was. No class in this file overrides it, so a
        /// reused pooled object keeps its old values until they are overwritten.
        /// </summary>
        public void Reset()
        {
        }

        public virtual void Dispose()
        {
            // Hands the object back to its pool. The caller must stop using it, because a later
            // Get can return this same instance to other code.
            ObjectPool<LogicalEntityNetState>.Return(this);
        }
        //-Serialization---------------------------
        public virtual void Serialize(IDataWriter writer)
        {
        }
        /// <summary>
        /// Reads nothing, matching Serialize, which writes nothing; any field added here must be
        /// added to both in the same position.
        /// </summary>
        public virtual void Deserialize(DataReader reader)
        {
        }

        /// <summary>
        /// A null prev or one that is not this type, or a subclass of it, fails the is test and
        /// throws InvalidOperationException; otherwise the call goes to the typed overload.
        /// </summary>
        public virtual void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            if (!(prev is LogicalEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((LogicalEntityNetState)prev, writer);
        }
        /// <summary>
        /// Non-virtual typed overload. Subclasses reach it through base with prev cast to this
        /// type, which picks this overload at compile time.
        /// </summary>
        public void DeltaSerialize(LogicalEntityNetState prev, IDataWriter writer)
        {
        }

        /// <summary>
        /// Same type guard as DeltaSerialize. The reader must pass the same previous snapshot the
        /// writer diffed against, or every delta decodes against the wrong baseline.
        /// </summary>
        public virtual void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            if (!(prev is LogicalEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((LogicalEntityNetState)prev, reader);
        }
        public void DeltaDeserialize(LogicalEntityNetState prev, DataReader reader)
        {
        }
    }

    /// <summary>
    /// Character snapshot: public state that goes out for every character, then an owner-only block
    /// that is written and read only when IsOwner is set.
    /// </summary>
    [Serializable]
    public class CharacterEntityNetState : PlayableEntityNetState
    {
        /// <summary>
        /// Stored in 0.01 steps: setting 2.5 keeps 250 in _VelX and reads back as 2.5, so any
        /// detail finer than 0.01 is lost.
        /// </summary>
        public float VelX
        {
            get { return MathUtils.DecodeFloat(this._VelX, 0.01f); }
            set { this._VelX = MathUtils.EncodeFloat(value, 0.01f); }
        }
        public float VelY
        {
            get { return MathUtils.DecodeFloat(this._VelY, 0.01f); }
            set { this._VelY = MathUtils.EncodeFloat(value, 0.01f); }
        }
        /// <summary>
        /// Fuel keeps 0.001 resolution, so a fuel value of 0.75 is held as 750 in _Fuel.
        /// </summary>
        public float Fuel
        {
            get { return MathUtils.DecodeFloat(this._Fuel, 0.001f); }
            set { this._Fuel = MathUtils.EncodeFloat(value, 0.001f); }
        }
        /// <summary>
        /// The correction values use a 0.00001 step, so 1.0 is stored as 100000. With an int32
        /// backing, only about ±21474 units can be represented (2147483647 / 100000).
        /// </summary>
        public float CorrectionPosX
        {
            get { return MathUtils.DecodeFloat(this._CorrectionPosX, 0.00001f); }
            set { this._CorrectionPosX = MathUtils.EncodeFloat(value, 0.00001f); }
        }
        public float CorrectionPosY
        {
            get { return MathUtils.DecodeFloat(this._CorrectionPosY, 0.00001f); }
            set { this._CorrectionPosY = MathUtils.EncodeFloat(value, 0.00001f); }
        }
        public float CorrectionVelX
        {
            get { return MathUtils.DecodeFloat(this._CorrectionVelX, 0.00001f); }
            set { this._CorrectionVelX = MathUtils.EncodeFloat(value, 0.00001f); }
        }
        public float CorrectionVelY
        {
            get { return MathUtils.DecodeFloat(this._CorrectionVelY, 0.00001f); }
            set { this._CorrectionVelY = MathUtils.EncodeFloat(value, 0.00001f); }
        }
        //-Character Data
        public ushort VisualID;
        /// <summary>
        /// Health, Shield, SuperShield, ShotSequence and NumCarriedFuelCells are single bytes, so
        /// each can only hold 0..255.
        /// </summary>
        public byte Health;
        public bool IsGibbed;
        public byte Shield;
        public byte SuperShield;
        public ushort PrimaryWeaponID;
        public ushort SecondaryWeaponID;
        public bool SelectedWeapon;
        public bool IsWeaponFiring;
        public bool IsWeaponOverheated;
        public byte ShotSequence;
        public bool OnFire;
        public bool IsStunned;
        public bool IsCarryingBomb;
        public bool IsSuperspeed;
        public bool MoveLeft;
        public bool MoveRight;
        public bool Jetpacking;
        public bool WasGrounded;
        public bool IsDodging;
        public bool IsGhosted;
        public bool IsInvisible;
        public bool IsDoubleDamage;
        public bool IsTriggerHappy;
        public bool IsSuperHealth;
        public bool IsSuperShield;
        public bool IsJetpackDeath;

        /// <summary>
        /// Serialization, cloning and deltas always use this raw integer, never the VelX float, so
        /// no encode/decode rounding happens on the way through.
        /// </summary>
        protected int _VelX;             //int32 w/ 100x fix
        protected int _VelY;             //int32 w/ 100x fix

        //Owner-Sent Data (not local-only)
        public byte NumCarriedFuelCells;

        //Owner Data
        public double RespawnTime;
        /// <summary>
        /// RespawnTime through KillerWeaponID form the owner block. These fields are sent only in
        /// snapshots whose IsOwner flag is set.
        /// </summary>
        public double StunRemoveTime;
        public double SuperspeedEndTime;
        public ushort PrimaryAmmo;
        public ushort SecondaryAmmo;
        /// <summary>
        /// Backing for Fuel; like every underscored int here, it goes on the wire as a varint of
        /// its scaled value.
        /// </summary>
        protected int _Fuel;                       //int32 w/ 1000x fix
        protected int _CorrectionPosX;           //int32 w/ 100,000x fix
        protected int _CorrectionPosY;           //int32 w/ 100,000x fix
        protected int _CorrectionVelX;           //int32 w/ 100,000x fix
        protected int _CorrectionVelY;           //int32 w/ 100,000x fix
        public bool WasSliding;
        public bool WasTouchingJumper;
        public bool CanDodge;
        public ushort KillerID;
        public ushort KillerWeaponID;

        public CharacterEntityNetState() { }

        //-Clone-----------------------------------
        public CharacterEntityNetState CloneDirect()
        {
            // Copies the raw backing ints rather than the float properties, so the clone matches
            // the source exactly and no value passes through a decode and re-encode.
            CharacterEntityNetState d = CharacterEntityNetState.Get();
            d._PosX = this._PosX;
            d._PosY = this._PosY;
            d._Angle = this._Angle;
            d.OwnerID = this.OwnerID;
            d.IsOwner = this.IsOwner;
            d.LastProcessedInputSequence = this.LastProcessedInputSequence;
            d.VisualID = this.VisualID;
            d.Health = this.Health;
            d.IsGibbed = this.IsGibbed;
            d.Shield = this.Shield;
            d.SuperShield = this.SuperShield;
            d.PrimaryWeaponID = this.PrimaryWeaponID;
            d.SecondaryWeaponID = this.SecondaryWeaponID;
            d.SelectedWeapon = this.SelectedWeapon;
            d.IsWeaponFiring = this.IsWeaponFiring;
            d.IsWeaponOverheated = this.IsWeaponOverheated;
            d.ShotSequence = this.ShotSequence;
            d.OnFire = this.OnFire;
            d.IsStunned = this.IsStunned;
            d.IsCarryingBomb = this.IsCarryingBomb;
            d.IsSuperspeed = this.IsSuperspeed;
            d.MoveLeft = this.MoveLeft;
            d.MoveRight = this.MoveRight;
            d.Jetpacking = this.Jetpacking;
            d.WasGrounded = this.WasGrounded;
            d.IsDodging = this.IsDodging;
            d.IsGhosted = this.IsGhosted;
            d.IsInvisible = this.IsInvisible;
            d.IsDoubleDamage = this.IsDoubleDamage;
            d.IsTriggerHappy = this.IsTriggerHappy;
            d.IsSuperHealth = this.IsSuperHealth;
            d.IsSuperShield = this.IsSuperShield;
            d.IsJetpackDeath = this.IsJetpackDeath;
            d._VelX = this._VelX;
            d._VelY = this._VelY;
            d.NumCarriedFuelCells = this.NumCarriedFuelCells;
            d.RespawnTime = this.RespawnTime;
            d.StunRemoveTime = this.StunRemoveTime;
            d.SuperspeedEndTime = this.SuperspeedEndTime;
            d.PrimaryAmmo = this.PrimaryAmmo;
            d.SecondaryAmmo = this.SecondaryAmmo;
            d._Fuel = this._Fuel;
            d._CorrectionPosX = this._CorrectionPosX;
            d._CorrectionPosY = this._CorrectionPosY;
            d._CorrectionVelX = this._CorrectionVelX;
            d._CorrectionVelY = this._CorrectionVelY;
            d.WasSliding = this.WasSliding;
            d.WasTouchingJumper = this.WasTouchingJumper;
            d.CanDodge = this.CanDodge;
            d.KillerID = this.KillerID;
            d.KillerWeaponID = this.KillerWeaponID;
            return d;
        }
        public override ISerializable Clone()
        {
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static new CharacterEntityNetState Get()
        {
            // The static new hides the base Get, so CharacterEntityNetState.Get returns the
            // derived type from its own pool.
            return ObjectPool<CharacterEntityNetState>.Get();
        }
        public override void Dispose()
        {
            // Returns the object only to the character pool. Base Dispose is not called, so the
            // same object is not also placed in a base-type pool.
            ObjectPool<CharacterEntityNetState>.Return(this);
        }
        //-Serialization---------------------------
        public override void Serialize(IDataWriter writer)
        {
            // Base fields come first, and Deserialize reads them first too, so this order is part
            // of the wire format.
            base.Serialize(writer);
            // Identifier-style ushorts go out as variable-length ints, while byte fields and bools
            // are written as-is.
            writer.WriteVarUInt16(this.VisualID);
            writer.WriteByte(this.Health);
            writer.WriteBool(this.IsGibbed);
            writer.WriteByte(this.Shield);
            writer.WriteByte(this.SuperShield);
            writer.WriteVarUInt16(this.PrimaryWeaponID);
            writer.WriteVarUInt16(this.SecondaryWeaponID);
            writer.WriteBool(this.SelectedWeapon);
            writer.WriteBool(this.IsWeaponFiring);
            writer.WriteBool(this.IsWeaponOverheated);
            writer.WriteByte(this.ShotSequence);
            writer.WriteBool(this.OnFire);
            writer.WriteBool(this.IsStunned);
            writer.WriteBool(this.IsCarryingBomb);
            writer.WriteBool(this.IsSuperspeed);
            writer.WriteBool(this.MoveLeft);
            writer.WriteBool(this.MoveRight);
            writer.WriteBool(this.Jetpacking);
            writer.WriteBool(this.WasGrounded);
            writer.WriteBool(this.IsDodging);
            writer.WriteBool(this.IsGhosted);
            writer.WriteBool(this.IsInvisible);
            writer.WriteBool(this.IsDoubleDamage);
            writer.WriteBool(this.IsTriggerHappy);
            writer.WriteBool(this.IsSuperHealth);
            writer.WriteBool(this.IsSuperShield);
            writer.WriteBool(this.IsJetpackDeath);
            // The scaled ints are sent, not floats, so a VelX of 2.5 goes out as the varint 250.
            writer.WriteVarInt32(this._VelX);
            writer.WriteVarInt32(this._VelY);

            //Owner-Sent Data
            writer.WriteByte(this.NumCarriedFuelCells);

            //Owner Data

            if (this.IsOwner)
            {
                // This block is written only when this snapshot's IsOwner is true. Deserialize
                // tests its own IsOwner after base.Deserialize, so both ends must see the same
                // flag, or every later read in the stream is misaligned.
                writer.WriteDouble(this.RespawnTime);
                writer.WriteDouble(this.StunRemoveTime);
                writer.WriteDouble(this.SuperspeedEndTime);
                writer.WriteVarUInt16(this.PrimaryAmmo);
                writer.WriteVarUInt16(this.SecondaryAmmo);
                writer.WriteVarInt32(this._Fuel);
                writer.WriteVarInt32(this._CorrectionPosX);
                writer.WriteVarInt32(this._CorrectionPosY);
                writer.WriteVarInt32(this._CorrectionVelX);
                writer.WriteVarInt32(this._CorrectionVelY);
                writer.WriteBool(this.WasSliding);
                writer.WriteBool(this.WasTouchingJumper);
                writer.WriteBool(this.CanDodge);
                writer.WriteVarUInt16(this.KillerID);
                writer.WriteVarUInt16(this.KillerWeaponID);
            }
        }
        /// <summary>
        /// Mirrors Serialize field for field; any field added, removed or reordered there must
        /// change here in the same way.
        /// </summary>
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            // Reads use the same encodings as the matching writes: varint for the ushorts, raw
            // byte for the byte fields, bool for the flags.
            this.VisualID = reader.ReadVarUInt16();
            this.Health = reader.ReadByte();
            this.IsGibbed = reader.ReadBool();
            this.Shield = reader.ReadByte();
            this.SuperShield = reader.ReadByte();
            this.PrimaryWeaponID = reader.ReadVarUInt16();
            this.SecondaryWeaponID = reader.ReadVarUInt16();
            this.SelectedWeapon = reader.ReadBool();
            this.IsWeaponFiring = reader.ReadBool();
            this.IsWeaponOverheated = reader.ReadBool();
            this.ShotSequence = reader.ReadByte();
            this.OnFire = reader.ReadBool();
            this.IsStunned = reader.ReadBool();
            this.IsCarryingBomb = reader.ReadBool();
            this.IsSuperspeed = reader.ReadBool();
            this.MoveLeft = reader.ReadBool();
            this.MoveRight = reader.ReadBool();
            this.Jetpacking = reader.ReadBool();
            this.WasGrounded = reader.ReadBool();
            this.IsDodging = reader.ReadBool();
            this.IsGhosted = reader.ReadBool();
            this.IsInvisible = reader.ReadBool();
            this.IsDoubleDamage = reader.ReadBool();
            this.IsTriggerHappy = reader.ReadBool();
            this.IsSuperHealth = reader.ReadBool();
            this.IsSuperShield = reader.ReadBool();
            this.IsJetpackDeath = reader.ReadBool();
            this._VelX = reader.ReadVarInt32();
            this._VelY = reader.ReadVarInt32();
            //Owner-Sent Data
            this.NumCarriedFuelCells = reader.ReadByte();

            //Owner Data
            if (this.IsOwner)
            {
                // When IsOwner is false, this block is not read, and these fields keep whatever
                // the instance held before, which may be values from an earlier use of a pooled
                // object.
                this.RespawnTime = reader.ReadDouble();
                this.StunRemoveTime = reader.ReadDouble();
                this.SuperspeedEndTime = reader.ReadDouble();
                this.PrimaryAmmo = reader.ReadVarUInt16();
                this.SecondaryAmmo = reader.ReadVarUInt16();
                this._Fuel = reader.ReadVarInt32();
                this._CorrectionPosX = reader.ReadVarInt32();
                this._CorrectionPosY = reader.ReadVarInt32();
                this._CorrectionVelX = reader.ReadVarInt32();
                this._CorrectionVelY = reader.ReadVarInt32();
                this.WasSliding = reader.ReadBool();
                this.WasTouchingJumper = reader.ReadBool();
                this.CanDodge = reader.ReadBool();
                this.KillerID = reader.ReadVarUInt16();
                this.KillerWeaponID = reader.ReadVarUInt16();
            }
        }

        /// <summary>
        /// Rejects a null prev or one of a different type before any bytes are written, so a failed
        /// call leaves the stream untouched.
        /// </summary>
        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            if (!(prev is CharacterEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((CharacterEntityNetState)prev, writer);
        }
        public void DeltaSerialize(CharacterEntityNetState prev, IDataWriter writer)
        {
            // Base fields are delta-coded first, and DeltaDeserialize applies them first as well.
            base.DeltaSerialize((PlayableEntityNetState)prev, writer);
            // Numeric fields go out as deltas against prev, while every bool is written in full
            // each time; both sides therefore need the identical prev snapshot.
            writer.WriteUInt16Delta(prev.VisualID, this.VisualID, true);
            writer.WriteByteDelta(prev.Health, this.Health);
            writer.WriteBool(this.IsGibbed);
            writer.WriteByteDelta(prev.Shield, this.Shield);
            writer.WriteByteDelta(prev.SuperShield, this.SuperShield);
            writer.WriteUInt16Delta(prev.PrimaryWeaponID, this.PrimaryWeaponID, true);
            writer.WriteUInt16Delta(prev.SecondaryWeaponID, this.SecondaryWeaponID, true);
            writer.WriteBool(this.SelectedWeapon);
            writer.WriteBool(this.IsWeaponFiring);
            writer.WriteBool(this.IsWeaponOverheated);
            writer.WriteByteDelta(prev.ShotSequence, this.ShotSequence);
            writer.WriteBool(this.OnFire);
            writer.WriteBool(this.IsStunned);
            writer.WriteBool(this.IsCarryingBomb);
            writer.WriteBool(this.IsSuperspeed);
            writer.WriteBool(this.MoveLeft);
            writer.WriteBool(this.MoveRight);
            writer.WriteBool(this.Jetpacking);
            writer.WriteBool(this.WasGrounded);
            writer.WriteBool(this.IsDodging);
            writer.WriteBool(this.IsGhosted);
            writer.WriteBool(this.IsInvisible);
            writer.WriteBool(this.IsDoubleDamage);
            writer.WriteBool(this.IsTriggerHappy);
            writer.WriteBool(this.IsSuperHealth);
            writer.WriteBool(this.IsSuperShield);
            writer.WriteBool(this.IsJetpackDeath);
            // Deltas work on the raw ints: VelX moving from 2.50 to 2.53 is a change of 3 in the
            // stored value, from 250 to 253.
            writer.WriteInt32Delta(prev._VelX, this._VelX, true);
            writer.WriteInt32Delta(prev._VelY, this._VelY, true);

            //Owner-Sent Data
            writer.WriteByteDelta(prev.NumCarriedFuelCells, this.NumCarriedFuelCells);

            //Owner Data

            if (this.IsOwner)
            {
                // Deltas are used only when prev also carried owner data. Otherwise prev's owner
                // fields were not part of its serialized state, so full values are sent.
                // DeltaDeserialize branches on the same prev.IsOwner.
                if (prev.IsOwner)
                {
                    writer.WriteDoubleDelta(prev.RespawnTime, this.RespawnTime);
                    writer.WriteDoubleDelta(prev.StunRemoveTime, this.StunRemoveTime);
                    writer.WriteDoubleDelta(prev.SuperspeedEndTime, this.SuperspeedEndTime);
                    writer.WriteUInt16Delta(prev.PrimaryAmmo, this.PrimaryAmmo, true);
                    writer.WriteUInt16Delta(prev.SecondaryAmmo, this.SecondaryAmmo, true);
                    writer.WriteInt32Delta(prev._Fuel, this._Fuel, true);
                    writer.WriteInt32Delta(prev._CorrectionPosX, this._CorrectionPosX, true);
                    writer.WriteInt32Delta(prev._CorrectionPosY, this._CorrectionPosY, true);
                    writer.WriteInt32Delta(prev._CorrectionVelX, this._CorrectionVelX, true);
                    writer.WriteInt32Delta(prev._CorrectionVelY, this._CorrectionVelY, true);
                    writer.WriteBool(this.WasSliding);
                    writer.WriteBool(this.WasTouchingJumper);
                    writer.WriteBool(this.CanDodge);
                    writer.WriteUInt16Delta(prev.KillerID, this.KillerID, true);
                    writer.WriteUInt16Delta(prev.KillerWeaponID, this.KillerWeaponID, true);
                }
                else
                {
                    // Full values in the same encodings as Serialize's owner block, so a reader
                    // without an owner baseline can decode them directly.
                    writer.WriteDouble(this.RespawnTime);
                    writer.WriteDouble(this.StunRemoveTime);
                    writer.WriteDouble(this.SuperspeedEndTime);
                    writer.WriteVarUInt16(this.PrimaryAmmo);
                    writer.WriteVarUInt16(this.SecondaryAmmo);
                    writer.WriteVarInt32(this._Fuel);
                    writer.WriteVarInt32(this._CorrectionPosX);
                    writer.WriteVarInt32(this._CorrectionPosY);
                    writer.WriteVarInt32(this._CorrectionVelX);
                    writer.WriteVarInt32(this._CorrectionVelY);
                    writer.WriteBool(this.WasSliding);
                    writer.WriteBool(this.WasTouchingJumper);
                    writer.WriteBool(this.CanDodge);
                    writer.WriteVarUInt16(this.KillerID);
                    writer.WriteVarUInt16(this.KillerWeaponID);
                }
            }
        }
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            if (!(prev is CharacterEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((CharacterEntityNetState)prev, reader);
        }
        /// <summary>
        /// Undoes DeltaSerialize in exactly the same order, adding each delta to the value held by
        /// prev; the result is written into this instance, and prev stays unchanged.
        /// </summary>
        public void DeltaDeserialize(CharacterEntityNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((PlayableEntityNetState)prev, reader);
            // Each delta read must use the same kind and options as its matching write, for
            // example ReadUInt16Delta with true to pair with WriteUInt16Delta with true.
            this.VisualID = reader.ReadUInt16Delta(prev.VisualID, true);
            this.Health = reader.ReadByteDelta(prev.Health);
            this.IsGibbed = reader.ReadBool();
            this.Shield = reader.ReadByteDelta(prev.Shield);
            this.SuperShield = reader.ReadByteDelta(prev.SuperShield);
            this.PrimaryWeaponID = reader.ReadUInt16Delta(prev.PrimaryWeaponID, true);
            this.SecondaryWeaponID = reader.ReadUInt16Delta(prev.SecondaryWeaponID, true);
            this.SelectedWeapon = reader.ReadBool();
            this.IsWeaponFiring = reader.ReadBool();
            this.IsWeaponOverheated = reader.ReadBool();
            this.ShotSequence = reader.ReadByteDelta(prev.ShotSequence);
            this.OnFire = reader.ReadBool();
            this.IsStunned = reader.ReadBool();
            this.IsCarryingBomb = reader.ReadBool();
            this.IsSuperspeed = reader.ReadBool();
            this.MoveLeft = reader.ReadBool();
            this.MoveRight = reader.ReadBool();
            this.Jetpacking = reader.ReadBool();
            this.WasGrounded = reader.ReadBool();
            this.IsDodging = reader.ReadBool();
            this.IsGhosted = reader.ReadBool();
            this.IsInvisible = reader.ReadBool();
            this.IsDoubleDamage = reader.ReadBool();
            this.IsTriggerHappy = reader.ReadBool();
            this.IsSuperHealth = reader.ReadBool();
            this.IsSuperShield = reader.ReadBool();
            this.IsJetpackDeath = reader.ReadBool();
            this._VelX = reader.ReadInt32Delta(prev._VelX, true);
            this._VelY = reader.ReadInt32Delta(prev._VelY, true);
            //Owner-Sent Data
            this.NumCarriedFuelCells = reader.ReadByteDelta(prev.NumCarriedFuelCells);

            //Owner Data
            if (this.IsOwner)
            {
                // IsOwner is not read in this method; the outer branch uses whatever
                // base.DeltaDeserialize left in it. The inner test on prev.IsOwner picks delta or
                // full values, exactly as the writer did.
                if (prev.IsOwner)
                {
                    this.RespawnTime = reader.ReadDoubleDelta(prev.RespawnTime);
                    this.StunRemoveTime = reader.ReadDoubleDelta(prev.StunRemoveTime);
                    this.SuperspeedEndTime = reader.ReadDoubleDelta(prev.SuperspeedEndTime);
                    this.PrimaryAmmo = reader.ReadUInt16Delta(prev.PrimaryAmmo, true);
                    this.SecondaryAmmo = reader.ReadUInt16Delta(prev.SecondaryAmmo, true);
                    this._Fuel = reader.ReadInt32Delta(prev._Fuel, true);
                    this._CorrectionPosX = reader.ReadInt32Delta(prev._CorrectionPosX, true);
                    this._CorrectionPosY = reader.ReadInt32Delta(prev._CorrectionPosY, true);
                    this._CorrectionVelX = reader.ReadInt32Delta(prev._CorrectionVelX, true);
                    this._CorrectionVelY = reader.ReadInt32Delta(prev._CorrectionVelY, true);
                    this.WasSliding = reader.ReadBool();
                    this.WasTouchingJumper = reader.ReadBool();
                    this.CanDodge = reader.ReadBool();
                    this.KillerID = reader.ReadUInt16Delta(prev.KillerID, true);
                    this.KillerWeaponID = reader.ReadUInt16Delta(prev.KillerWeaponID, true);
                }
                else
                {
                    // prev had no owner block, so full values follow in the same encodings as the
                    // writer's else branch.
                    this.RespawnTime = reader.ReadDouble();
                    this.StunRemoveTime = reader.ReadDouble();
                    this.SuperspeedEndTime = reader.ReadDouble();
                    this.PrimaryAmmo = reader.ReadVarUInt16();
                    this.SecondaryAmmo = reader.ReadVarUInt16();
                    this._Fuel = reader.ReadVarInt32();
                    this._CorrectionPosX = reader.ReadVarInt32();
                    this._CorrectionPosY = reader.ReadVarInt32();
                    this._CorrectionVelX = reader.ReadVarInt32();
                    this._CorrectionVelY = reader.ReadVarInt32();
                    this.WasSliding = reader.ReadBool();
                    this.WasTouchingJumper = reader.ReadBool();
                    this.CanDodge = reader.ReadBool();
                    this.KillerID = reader.ReadVarUInt16();
                    this.KillerWeaponID = reader.ReadVarUInt16();
                }
            }
        }
    }

    /// <summary>
    /// Match-level snapshot: host, mode, phase, round, clock and map, plus the two team scores when
    /// the mode is team based.
    /// </summary>
    [Serializable]
    public class GameModeNetState : LogicalEntityNetState
    {
        public GameModeNetState() { }
        public int CustomGameHostUserID;
        public int GameModeID;
        /// <summary>
        /// Full serialization carries only 4 bits of this field, so phases must stay within 0..15
        /// to survive Serialize and Deserialize.
        /// </summary>
        public uint GamePhase;
        public int Round;
        public double GameTime;
        public int MapID;

        /// <summary>
        /// Decides whether Team1Score and Team2Score are on the wire at all.
        /// </summary>
        public bool IsTeamBased;
        public short Team1Score;
        public short Team2Score;

        //-Clone-----------------------------------
        public GameModeNetState CloneDirect()
        {
            // Copies every field this class declares. The base class has no state to copy, so no
            // base fields are involved.
            GameModeNetState d = GameModeNetState.Get();
            d.CustomGameHostUserID = this.CustomGameHostUserID;
            d.GameModeID = this.GameModeID;
            d.GamePhase = this.GamePhase;
            d.Round = this.Round;
            d.GameTime = this.GameTime;
            d.MapID = this.MapID;

            d.IsTeamBased = this.IsTeamBased;
            d.Team1Score = this.Team1Score;
            d.Team2Score = this.Team2Score;

            return d;
        }
        public override ISerializable Clone()
        {
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static new GameModeNetState Get()
        {
            // This type has its own pool, separate from the LogicalEntityNetState pool because of
            // the hiding static Get.
            return ObjectPool<GameModeNetState>.Get();
        }
        public override void Dispose()
        {
            // Returns the object only to this type's pool; base Dispose is not called.
            ObjectPool<GameModeNetState>.Return(this);
        }
        //-Serialization---------------------------
        public override void Serialize(IDataWriter writer)
        {
            base.Serialize(writer);
            writer.WriteVarInt32(this.CustomGameHostUserID);
            writer.WriteVarInt32(this.GameModeID);
            // Four bits: phase 9 goes out as binary 1001, while values of 16 and up do not fit in
            // this field.
            writer.WriteBits(this.GamePhase, 4);
            writer.WriteVarInt32(this.Round);
            writer.WriteDouble(this.GameTime);
            writer.WriteVarInt32(this.MapID);
            writer.WriteBool(this.IsTeamBased);
            // Scores are sent only for team modes. In other modes, Deserialize leaves Team1Score
            // and Team2Score as they were.
            if (this.IsTeamBased)
            {
                writer.WriteVarInt16(this.Team1Score);
                writer.WriteVarInt16(this.Team2Score);
            }
        }
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            this.CustomGameHostUserID = reader.ReadVarInt32();
            this.GameModeID = reader.ReadVarInt32();
            // Reads the 4-bit phase back as a uint in 0..15, matching the WriteBits call above.
            this.GamePhase = reader.ReadBits(4);
            this.Round = reader.ReadVarInt32();
            this.GameTime = reader.ReadDouble();
            this.MapID = reader.ReadVarInt32();
            this.IsTeamBased = reader.ReadBool();
            if (this.IsTeamBased)
            {
                // The scores are read only when the flag just read is true, mirroring the write
                // side.
                this.Team1Score = reader.ReadVarInt16();
                this.Team2Score = reader.ReadVarInt16();
            }
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            if (!(prev is GameModeNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((GameModeNetState)prev, writer);
        }
        public void DeltaSerialize(GameModeNetState prev, IDataWriter writer)
        {
            // The base writes nothing, so this class's fields start the delta payload.
            base.DeltaSerialize((LogicalEntityNetState)prev, writer);
            writer.WriteInt32Delta(prev.CustomGameHostUserID, this.CustomGameHostUserID, true);
            writer.WriteInt32Delta(prev.GameModeID, this.GameModeID, true);
            // The delta path codes GamePhase as a uint delta rather than the 4-bit field used by
            // Serialize, so the two paths lay out this field differently.
            writer.WriteUInt32Delta(prev.GamePhase, this.GamePhase, true);
            writer.WriteInt32Delta(prev.Round, this.Round, true);
            // The clock is sent as a double delta against prev.GameTime.
            writer.WriteDoubleDelta(prev.GameTime, this.GameTime);
            writer.WriteInt32Delta(prev.MapID, this.MapID, true);
            writer.WriteBool(this.IsTeamBased);
            if (this.IsTeamBased)
            {
                // Scores become deltas only if prev also carried them. On switching into a team
                // mode, full scores are sent because prev's scores were not part of its serialized
                // state.
                if (prev.IsTeamBased)
                {
                    writer.WriteInt16Delta(prev.Team1Score, this.Team1Score, true);
                    writer.WriteInt16Delta(prev.Team2Score, this.Team2Score, true);
                }
                else
                {
                    writer.WriteVarInt16(this.Team1Score);
                    writer.WriteVarInt16(this.Team2Score);
                }
            }
        }
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            if (!(prev is GameModeNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((GameModeNetState)prev, reader);
        }
        public void DeltaDeserialize(GameModeNetState prev, DataReader reader)
        {
            // Reads in the same order DeltaSerialize wrote, with every delta taken against the
            // matching field of prev.
            base.DeltaDeserialize((LogicalEntityNetState)prev, reader);
            this.CustomGameHostUserID = reader.ReadInt32Delta(prev.CustomGameHostUserID, true);
            this.GameModeID = reader.ReadInt32Delta(prev.GameModeID, true);
            this.GamePhase = reader.ReadUInt32Delta(prev.GamePhase, true);
            this.Round = reader.ReadInt32Delta(prev.Round, true);
            this.GameTime = reader.ReadDoubleDelta(prev.GameTime);
            this.MapID = reader.ReadInt32Delta(prev.MapID, true);
            this.IsTeamBased = reader.ReadBool();
            if (this.IsTeamBased)
            {
                // Same branch as the writer: score deltas need prev.IsTeamBased, or else full
                // varints follow.
                if (prev.IsTeamBased)
                {
                    this.Team1Score = reader.ReadInt16Delta(prev.Team1Score, true);
                    this.Team2Score = reader.ReadInt16Delta(prev.Team2Score, true);
                }
                else
                {
                    this.Team1Score = reader.ReadVarInt16();
                    this.Team2Score = reader.ReadVarInt16();
                }
            }
        }
    }

    /// <summary>
    /// Pickup snapshot: precise position, dropped and awake flags, and a velocity that is on the
    /// wire only while the pickup is awake.
    /// </summary>
    [Serializable]
    public class PickupEntityNetState : PropEntityNetState
    {
        //Entity State
        public float PrecisePosX
        {
            // 0.00001 step: an x of 12.34567 is stored as 1234567, and the int32 backing limits
            // the range to about ±21474 units.
            get { return MathUtils.DecodeFloat(this._PrecisePosX, 0.00001f); }
            set { this._PrecisePosX = MathUtils.EncodeFloat(value, 0.00001f); }
        }
        public float PrecisePosY
        {
            get { return MathUtils.DecodeFloat(this._PrecisePosY, 0.00001f); }
            set { this._PrecisePosY = MathUtils.EncodeFloat(value, 0.00001f); }
        }
        /// <summary>
        /// Pickup velocity uses the same 0.00001 step as its position, finer than the 0.01 step of
        /// the character velocity.
        /// </summary>
        public float VelX
        {
            get { return MathUtils.DecodeFloat(this._VelX, 0.00001f); }
            set { this._VelX = MathUtils.EncodeFloat(value, 0.00001f); }
        }
        public float VelY
        {
            get { return MathUtils.DecodeFloat(this._VelY, 0.00001f); }
            set { this._VelY = MathUtils.EncodeFloat(value, 0.00001f); }
        }
        protected int _PrecisePosX;     //int32 w/ 100,000x fix
        protected int _PrecisePosY;     //int32 w/ 100,000x fix
        public bool IsDropped;
        /// <summary>
        /// Gates velocity on the wire; while it is false, velocity is neither written nor read.
        /// </summary>
        public bool IsAwake;

        protected int _VelX;            //int32 w/ 100,000x fix
        protected int _VelY;            //int32 w/ 100,000x fix

        public PickupEntityNetState() { }
        //-Clone-----------------------------------
        public PickupEntityNetState CloneDirect()
        {
            // Copies the raw backing ints, so positions and velocity carry over without float
            // rounding.
            PickupEntityNetState d = PickupEntityNetState.Get();
            d._PosX = this._PosX;
            d._PosY = this._PosY;
            d._Angle = this._Angle;
            d._PrecisePosX = this._PrecisePosX;
            d._PrecisePosY = this._PrecisePosY;
            d.IsDropped = this.IsDropped;
            d.IsAwake = this.IsAwake;
            d._VelX = this._VelX;
            d._VelY = this._VelY;
            return d;
        }
        public override ISerializable Clone()
        {
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static new PickupEntityNetState Get()
        {
            // Static new hides the base Get, so this returns a PickupEntityNetState from its own
            // pool.
            return ObjectPool<PickupEntityNetState>.Get();
        }
        public override void Dispose()
        {
            // Returns the object only to the pickup pool; base Dispose is not called.
            ObjectPool<PickupEntityNetState>.Return(this);
        }
        //-Serialization---------------------------
        public override void Serialize(IDataWriter writer)
        {
            // Base fields first, then the precise position as scaled varints; Deserialize follows
            // the same order.
            base.Serialize(writer);
            writer.WriteVarInt32(this._PrecisePosX);
            writer.WriteVarInt32(this._PrecisePosY);
            writer.WriteBool(this.IsDropped);
            writer.WriteBool(this.IsAwake);
            // A resting pickup skips velocity entirely. On read, the velocity fields then keep
            // their previous contents.
            if (this.IsAwake)
            {
                writer.WriteVarInt32(this._VelX);
                writer.WriteVarInt32(this._VelY);
            }
        }
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            this._PrecisePosX = reader.ReadVarInt32();
            this._PrecisePosY = reader.ReadVarInt32();
            this.IsDropped = reader.ReadBool();
            this.IsAwake = reader.ReadBool();
            // Mirrors the writer's gate, using the flag just read from the stream.
            if (this.IsAwake)
            {
                this._VelX = reader.ReadVarInt32();
                this._VelY = reader.ReadVarInt32();
            }
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            if (!(prev is PickupEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((PickupEntityNetState)prev, writer);
        }
        public void DeltaSerialize(PickupEntityNetState prev, IDataWriter writer)
        {
            // Base fields are delta-coded first, matching the order in DeltaDeserialize.
            base.DeltaSerialize((PropEntityNetState)prev, writer);
            // Position deltas are in 0.00001 units: a move from 1.00000 to 1.00250 is written as a
            // change of 250.
            writer.WriteInt32Delta(prev._PrecisePosX, this._PrecisePosX, true);
            writer.WriteInt32Delta(prev._PrecisePosY, this._PrecisePosY, true);
            writer.WriteBool(this.IsDropped);
            writer.WriteBool(this.IsAwake);
            if (this.IsAwake)
            {
                // Velocity deltas need prev to have been awake as well. When the pickup wakes,
                // full values are sent because prev's velocity was not on the wire.
                if (prev.IsAwake)
                {
                    writer.WriteInt32Delta(prev._VelX, this._VelX, true);
                    writer.WriteInt32Delta(prev._VelY, this._VelY, true);
                }
                else
                {
                    writer.WriteVarInt32(this._VelX);
                    writer.WriteVarInt32(this._VelY);
                }
            }
        }
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            if (!(prev is PickupEntityNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((PickupEntityNetState)prev, reader);
        }
        public void DeltaDeserialize(PickupEntityNetState prev, DataReader reader)
        {
            // Reads base fields first, then this class's fields in the writer's order, with deltas
            // taken against prev.
            base.DeltaDeserialize((PropEntityNetState)prev, reader);
            this._PrecisePosX = reader.ReadInt32Delta(prev._PrecisePosX, true);
            this._PrecisePosY = reader.ReadInt32Delta(prev._PrecisePosY, true);
            this.IsDropped = reader.ReadBool();
            this.IsAwake = reader.ReadBool();
            if (this.IsAwake)
            {
                // Same branch as the writer: deltas if prev was awake, otherwise full varints.
                if (prev.IsAwake)
                {
                    this._VelX = reader.ReadInt32Delta(prev._VelX, true);
                    this._VelY = reader.ReadInt32Delta(prev._VelY, true);
                }
                else
                {
                    this._VelX = reader.ReadVarInt32();
                    this._VelY = reader.ReadVarInt32();
                }
            }
        }
    }
}
