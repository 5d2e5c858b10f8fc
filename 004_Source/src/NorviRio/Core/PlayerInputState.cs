/*
 * Holds one frame of player input, made of nine button flags and an aim angle, and converts it to
 * and from a bit stream in two forms. The full encoding sends every field. The delta encoding,
 * measured against a previous frame, sends only the flag groups that changed plus an angle delta.
 * The reader must use the same previous frame the writer used. Each write method has a matching
 * read method whose field order it must keep.
 */
using Neon.Core.IO;
using System.Text;

namespace NorviRio.Core
{
    /// <summary>
    /// Structure that holds input that can be used for input entity processing.
    /// </summary>
    public struct PlayerInputState
    {
        public bool MoveUp;
        public bool MoveDown;
        public bool MoveLeft;
        public bool MoveRight;
        public bool Fire;
        public bool FireCancel;
        public bool IsSecondary;
        public bool UsePerk;
        public bool Dodge;
        /// <summary>
        /// In the full encoding the angle is sent wrapped into the 0 to 360 range at 0.01
        /// precision.
        /// </summary>
        public float Angle;

        /// <summary>
        /// Serialize this input into a binary.
        /// </summary>
        /// <param name="writer">Write stream.</param>
        public void Serialize(DataWriter writer)
        {
            // Field order here must match Deserialize exactly, since the stream carries no field
            // names.
            writer.WriteBool(this.MoveUp);
            writer.WriteBool(this.MoveDown);
            writer.WriteBool(this.MoveLeft);
            writer.WriteBool(this.MoveRight);
            writer.WriteBool(this.Fire);
            writer.WriteBool(this.FireCancel);
            writer.WriteBool(this.IsSecondary);
            writer.WriteBool(this.UsePerk);
            writer.WriteBool(this.Dodge);
            writer.WriteSingle(MathUtils.WrapAngle(this.Angle), 0, 360, 0.01f);
        }

        /// <summary>
        /// Deserialize state from a binary.
        /// </summary>
        /// <param name="reader">Read stream.</param>
        public void Deserialize(DataReader reader)
        {
            // Since this is a struct, these assignments persist only when the method is called on
            // a variable, not on a copy.
            this.MoveUp = reader.ReadBool();
            this.MoveDown = reader.ReadBool();
            this.MoveLeft = reader.ReadBool();
            this.MoveRight = reader.ReadBool();
            this.Fire = reader.ReadBool();
            this.FireCancel = reader.ReadBool();
            this.IsSecondary = reader.ReadBool();
            this.UsePerk = reader.ReadBool();
            this.Dodge = reader.ReadBool();
            this.Angle = reader.ReadSingle(0, 360, 0.01f);
        }

        /// <summary>
        /// Serialize this input state as a delta with an existing
        /// input state.
        /// </summary>
        /// <param name="prev">Previous state.</param>
        /// <param name="writer">Write stream.</param>
        public void SerializeDelta(PlayerInputState prev, DataWriter writer)
        {
            // Flags are grouped so that an unchanged group costs one bit. If only Fire flips, the
            // output is false, true, the five misc flags, then the angle delta, with no movement
            // bits.
            bool moveChanged = prev.MoveUp != MoveUp || prev.MoveDown != MoveDown || prev.MoveLeft != MoveLeft || prev.MoveRight != MoveRight;
            bool miscChanged = prev.Fire != Fire || prev.FireCancel != FireCancel || prev.IsSecondary != IsSecondary || prev.UsePerk != UsePerk || prev.Dodge != Dodge;

            writer.WriteBool(moveChanged);
            writer.WriteBool(miscChanged);

            if (moveChanged)
            {
                writer.WriteBool(MoveUp);
                writer.WriteBool(MoveDown);
                writer.WriteBool(MoveLeft);
                writer.WriteBool(MoveRight);
            }

            if (miscChanged)
            {
                writer.WriteBool(Fire);
                writer.WriteBool(FireCancel);
                writer.WriteBool(IsSecondary);
                writer.WriteBool(UsePerk);
                writer.WriteBool(Dodge);
            }

            // The angle is always written, as a delta from the previous frame's angle at 0.01
            // precision.
            writer.WriteSingleDelta(prev.Angle, Angle, 0.01f, true);
        }

        /// <summary>
        /// Deserialize this input state as a delta with an existing
        /// input state.
        /// </summary>
        /// <param name="prev">Previous state.</param>
        /// <param name="reader">Read stream.</param>
        public void DeserializeDelta(PlayerInputState prev, DataReader reader)
        {
            bool moveChanged = reader.ReadBool();
            bool miscChanged = reader.ReadBool();

            // A false flag means the group was not sent, so its values are copied from prev
            // instead of being read.
            if (moveChanged)
            {
                MoveUp = reader.ReadBool();
                MoveDown = reader.ReadBool();
                MoveLeft = reader.ReadBool();
                MoveRight = reader.ReadBool();
            }
            else
            {
                MoveUp = prev.MoveUp;
                MoveDown = prev.MoveDown;
                MoveLeft = prev.MoveLeft;
                MoveRight = prev.MoveRight;
            }

            if (miscChanged)
            {
                Fire = reader.ReadBool();
                FireCancel = reader.ReadBool();
                IsSecondary = reader.ReadBool();
                UsePerk = reader.ReadBool();
                Dodge = reader.ReadBool();
            }
            else
            {
                Fire = prev.Fire;
                FireCancel = prev.FireCancel;
                IsSecondary = prev.IsSecondary;
                UsePerk = prev.UsePerk;
                Dodge = prev.Dodge;
            }

            // Rebuilt relative to prev.Angle, so a wrong prev frame shifts the angle as well as
            // the unchanged flags.
            Angle = reader.ReadSingleDelta(prev.Angle, 0.01f, true);
        }
    
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Lists only the flags that are set, then the angle; for example, Up and Fire at 90
            // degrees gives "Up Fire Angle 90".
            if (MoveUp) sb.Append("Up ");
            if (MoveDown) sb.Append("Down ");
            if (MoveLeft) sb.Append("Left ");
            if (MoveRight) sb.Append("Right ");
            if (Fire) sb.Append("Fire ");
            if (FireCancel) sb.Append("FireCancel ");
            if (IsSecondary) sb.Append("IsSecondary ");
            if (UsePerk) sb.Append("UsePerk ");
            if (Dodge) sb.Append("Dodge ");

            sb.Append("Angle " + Angle);

            return sb.ToString();
        }
    }
}
