/*
 * Holds the per-player network snapshot: identity, clan tag, rank, match statistics, perk state,
 * team, ready flag, cosmetic IDs and the ID of the controlled entity. It derives from
 * LogicalEntityNetState, not PropEntityNetState, so it carries no position. Serialize and
 * Deserialize write and read the fields in one fixed order after the base fields. The delta pair
 * keeps that order but encodes most fields against the previous snapshot, while the bools and
 * PerkCharge are always sent whole. Objects come from a per-type pool through Get and Clone and go
 * back to it through Dispose.
 */
using System;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
    /// <summary>
    /// This is the snapshot of a player: who they are, their team, score, perk and the entity
    /// they control. IsOwner is set for the client that owns the player.
    /// </summary>
    [Serializable]
    public class PlayerControllerNetState : LogicalEntityNetState
    {
        /// <summary>
        /// Written whole as a bool in both full and delta forms, never against prev.
        /// </summary>
        public bool IsOwner;
        /// <summary>
        /// Name and ClanTag are strings; full snapshots send them with WriteString and deltas send
        /// them with WriteStringDelta against prev's value.
        /// </summary>
        public string Name;
        public ushort PlayerID;
        public int UserID;
        public int BadgeID;
        public string ClanTag;
        public int ClanTagSymbol;
        public int ClanTagColor1;
        public int ClanTagColor2;
        public int Rank;
        /// <summary>
        /// Kills, Deaths, Assists, Suicides and Caps are bytes, so each holds 0 to 255 and takes a
        /// single WriteByte in full snapshots.
        /// </summary>
        public byte Kills;
        public byte Deaths;
        public byte Assists;
        public byte Suicides;
        public byte Caps;
        /// <summary>
        /// Unsigned 16-bit, 0 to 65535.
        /// </summary>
        public ushort Score;
        /// <summary>
        /// A raw float rather than fixed-point, sent whole with WriteSingle even in deltas, so it
        /// costs the full value in every update.
        /// </summary>
        public float PerkCharge;
        public uint PerkID;
        public byte SpreeCount;
        /// <summary>
        /// Written as a variable-length unsigned 32-bit value, and in deltas against prev's value.
        /// </summary>
        public uint ControlledEntity;
        public byte Team;
        public bool IsReady;
        public int AvatarID;
        /// <summary>
        /// The only signed 16-bit field here, so it goes through the Int16 reader and writer rather
        /// than the UInt16 ones.
        /// </summary>
        public short SkinID;
        public byte JetpackID;
        public int WeaponID;

        public PlayerControllerNetState() { }
        //-Clone-----------------------------------
        public PlayerControllerNetState CloneDirect()
        {
            // Name and ClanTag are copied by reference, which is enough because C# strings are
            // immutable; every other field is a value type.
            PlayerControllerNetState d = PlayerControllerNetState.Get();
            d.IsOwner = this.IsOwner;
            d.Name = this.Name;
            d.PlayerID = this.PlayerID;
            d.UserID = this.UserID;
            d.BadgeID = this.BadgeID;
            d.ClanTag = this.ClanTag;
            d.ClanTagSymbol = this.ClanTagSymbol;
            d.ClanTagColor1 = this.ClanTagColor1;
            d.ClanTagColor2 = this.ClanTagColor2;
            d.Rank = this.Rank;
            d.Kills = this.Kills;
            d.Deaths = this.Deaths;
            d.Assists = this.Assists;
            d.Suicides = this.Suicides;
            d.Caps = this.Caps;
            d.Score = this.Score;
            d.PerkCharge = this.PerkCharge;
            d.PerkID = this.PerkID;
            d.SpreeCount = this.SpreeCount;
            d.ControlledEntity = this.ControlledEntity;
            d.Team = this.Team;
            d.IsReady = this.IsReady;
            d.AvatarID = this.AvatarID;
            d.SkinID = this.SkinID;
            d.JetpackID = this.JetpackID;
            d.WeaponID = this.WeaponID;
            return d;
        }
        public override ISerializable Clone()
        {
            return this.CloneDirect();
        }
        //-Poolable--------------------------------
        public static new PlayerControllerNetState Get()
        {
            // The new Get keeps pooled objects of this exact type, so clones made here pass the
            // type checks in the delta overrides.
            return ObjectPool<PlayerControllerNetState>.Get();
        }
        public override void Dispose()
        {
            // A later Get can hand the returned object out again, so callers must not use it
            // afterwards.
            ObjectPool<PlayerControllerNetState>.Return(this);
        }
        //-Serialization---------------------------
        public override void Serialize(IDataWriter writer)
        {
            // The base fields come first; each Write below pairs with a Read at the same position
            // in Deserialize, so adding, removing or reordering a field must change both.
            base.Serialize(writer);
            writer.WriteBool(this.IsOwner);
            writer.WriteString(this.Name);
            writer.WriteVarUInt16(this.PlayerID);
            writer.WriteVarInt32(this.UserID);
            writer.WriteVarInt32(this.BadgeID);
            writer.WriteString(this.ClanTag);
            writer.WriteVarInt32(this.ClanTagSymbol);
            writer.WriteVarInt32(this.ClanTagColor1);
            writer.WriteVarInt32(this.ClanTagColor2);
            writer.WriteVarInt32(this.Rank);
            writer.WriteByte(this.Kills);
            writer.WriteByte(this.Deaths);
            writer.WriteByte(this.Assists);
            writer.WriteByte(this.Suicides);
            writer.WriteByte(this.Caps);
            writer.WriteVarUInt16(this.Score);
            writer.WriteSingle(this.PerkCharge);
            writer.WriteVarUInt32(this.PerkID);
            writer.WriteByte(this.SpreeCount);
            writer.WriteVarUInt32(this.ControlledEntity);
            writer.WriteByte(this.Team);
            writer.WriteBool(this.IsReady);
            writer.WriteVarInt32(this.AvatarID);
            writer.WriteVarInt16(this.SkinID);
            writer.WriteByte(this.JetpackID);
            writer.WriteVarInt32(this.WeaponID);
        }
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            this.IsOwner = reader.ReadBool();
            // Reads in exactly the order Serialize wrote; one mismatch shifts every later field.
            this.Name = reader.ReadString();
            this.PlayerID = reader.ReadVarUInt16();
            this.UserID = reader.ReadVarInt32();
            this.BadgeID = reader.ReadVarInt32();
            this.ClanTag = reader.ReadString();
            this.ClanTagSymbol = reader.ReadVarInt32();
            this.ClanTagColor1 = reader.ReadVarInt32();
            this.ClanTagColor2 = reader.ReadVarInt32();
            this.Rank = reader.ReadVarInt32();
            this.Kills = reader.ReadByte();
            this.Deaths = reader.ReadByte();
            this.Assists = reader.ReadByte();
            this.Suicides = reader.ReadByte();
            this.Caps = reader.ReadByte();
            this.Score = reader.ReadVarUInt16();
            this.PerkCharge = reader.ReadSingle();
            this.PerkID = reader.ReadVarUInt32();
            this.SpreeCount = reader.ReadByte();
            this.ControlledEntity = reader.ReadVarUInt32();
            this.Team = reader.ReadByte();
            this.IsReady = reader.ReadBool();
            this.AvatarID = reader.ReadVarInt32();
            this.SkinID = reader.ReadVarInt16();
            this.JetpackID = reader.ReadByte();
            this.WeaponID = reader.ReadVarInt32();
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            // A null prev or one of another type throws.
            if (!(prev is PlayerControllerNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaSerialize((PlayerControllerNetState)prev, writer);
        }
        public void DeltaSerialize(PlayerControllerNetState prev, IDataWriter writer)
        {
            // Casting prev to LogicalEntityNetState picks the base typed overload for the
            // inherited fields.
            base.DeltaSerialize((LogicalEntityNetState)prev, writer);
            writer.WriteBool(this.IsOwner);
            writer.WriteStringDelta(prev.Name, this.Name);
            writer.WriteUInt16Delta(prev.PlayerID, this.PlayerID, true);
            writer.WriteInt32Delta(prev.UserID, this.UserID, true);
            writer.WriteInt32Delta(prev.BadgeID, this.BadgeID, true);
            writer.WriteStringDelta(prev.ClanTag, this.ClanTag);
            writer.WriteInt32Delta(prev.ClanTagSymbol, this.ClanTagSymbol, true);
            writer.WriteInt32Delta(prev.ClanTagColor1, this.ClanTagColor1, true);
            writer.WriteInt32Delta(prev.ClanTagColor2, this.ClanTagColor2, true);
            writer.WriteInt32Delta(prev.Rank, this.Rank, true);
            // The byte stats use WriteByteDelta, which takes only prev and the new value, unlike
            // the wider integer deltas that also pass true.
            writer.WriteByteDelta(prev.Kills, this.Kills);
            writer.WriteByteDelta(prev.Deaths, this.Deaths);
            writer.WriteByteDelta(prev.Assists, this.Assists);
            writer.WriteByteDelta(prev.Suicides, this.Suicides);
            writer.WriteByteDelta(prev.Caps, this.Caps);
            writer.WriteUInt16Delta(prev.Score, this.Score, true);
            // PerkCharge skips delta encoding, so even a small change sends the full float.
            writer.WriteSingle(this.PerkCharge);
            writer.WriteUInt32Delta(prev.PerkID, this.PerkID, true);
            writer.WriteByteDelta(prev.SpreeCount, this.SpreeCount);
            writer.WriteUInt32Delta(prev.ControlledEntity, this.ControlledEntity, true);
            writer.WriteByteDelta(prev.Team, this.Team);
            writer.WriteBool(this.IsReady);
            writer.WriteInt32Delta(prev.AvatarID, this.AvatarID, true);
            writer.WriteInt16Delta(prev.SkinID, this.SkinID, true);
            writer.WriteByteDelta(prev.JetpackID, this.JetpackID);
            writer.WriteInt32Delta(prev.WeaponID, this.WeaponID, true);
        }
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            // A null prev or one of another type throws.
            if (!(prev is PlayerControllerNetState))
            {
                throw new InvalidOperationException();
            }
            this.DeltaDeserialize((PlayerControllerNetState)prev, reader);
        }
        public void DeltaDeserialize(PlayerControllerNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((LogicalEntityNetState)prev, reader);
            // Every read here uses the same prev the writer used; a reader holding a different
            // prev would rebuild wrong values for each delta-coded field.
            this.IsOwner = reader.ReadBool();
            this.Name = reader.ReadStringDelta(prev.Name);
            this.PlayerID = reader.ReadUInt16Delta(prev.PlayerID, true);
            this.UserID = reader.ReadInt32Delta(prev.UserID, true);
            this.BadgeID = reader.ReadInt32Delta(prev.BadgeID, true);
            this.ClanTag = reader.ReadStringDelta(prev.ClanTag);
            this.ClanTagSymbol = reader.ReadInt32Delta(prev.ClanTagSymbol, true);
            this.ClanTagColor1 = reader.ReadInt32Delta(prev.ClanTagColor1, true);
            this.ClanTagColor2 = reader.ReadInt32Delta(prev.ClanTagColor2, true);
            this.Rank = reader.ReadInt32Delta(prev.Rank, true);
            this.Kills = reader.ReadByteDelta(prev.Kills);
            this.Deaths = reader.ReadByteDelta(prev.Deaths);
            this.Assists = reader.ReadByteDelta(prev.Assists);
            this.Suicides = reader.ReadByteDelta(prev.Suicides);
            this.Caps = reader.ReadByteDelta(prev.Caps);
            this.Score = reader.ReadUInt16Delta(prev.Score, true);
            // Read whole, matching the plain WriteSingle in DeltaSerialize.
            this.PerkCharge = reader.ReadSingle();
            this.PerkID = reader.ReadUInt32Delta(prev.PerkID, true);
            this.SpreeCount = reader.ReadByteDelta(prev.SpreeCount);
            this.ControlledEntity = reader.ReadUInt32Delta(prev.ControlledEntity, true);
            this.Team = reader.ReadByteDelta(prev.Team);
            this.IsReady = reader.ReadBool();
            this.AvatarID = reader.ReadInt32Delta(prev.AvatarID, true);
            this.SkinID = reader.ReadInt16Delta(prev.SkinID, true);
            this.JetpackID = reader.ReadByteDelta(prev.JetpackID);
            // WeaponID is last in every form, so a new field appended after it must go at the end
            // of Serialize, Deserialize, both typed delta methods and CloneDirect.
            this.WeaponID = reader.ReadInt32Delta(prev.WeaponID, true);
        }
    }
}
