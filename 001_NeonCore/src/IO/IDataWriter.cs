/*
 * Declares the full write surface that ISerializable.Serialize and DeltaSerialize accept. The same
 * serialization code can therefore run against a real DataWriter to send, or against
 * DataWriteMeasurer to size the result first.
 */
namespace Neon.Core.IO
{
    /// <summary>
    /// The writes of DataWriter; DataWriteMeasurer implements them too, to size a message before
    /// it is written.
    /// </summary>
    public interface IDataWriter
    {
        /// <summary>
        /// Bytes output so far.
        /// </summary>
        uint Position { get; }

        void WriteBool(bool value);
        void WriteChar(char value);
        void WriteByte(byte value);
        /// <summary>
        /// Ranged overloads take bounds next to the value, and each implementer must honour the
        /// same bounds for sizes to agree.
        /// </summary>
        void WriteByte(byte value, byte min, byte max);
        void WriteSByte(sbyte value);
        void WriteInt16(short value);
        void WriteUInt16(ushort value);
        void WriteVarInt16(short value);
        void WriteVarUInt16(ushort value);
        void WritePackedUInt32(uint value);
        void WritePackedUInt64(ulong value);
        void WriteVarInt32(int value);
        void WriteVarUInt32(uint value);
        void WriteUInt16(ushort value, ushort min, ushort max);
        void WriteInt32(int value);
        void WriteInt32(int value, int min, int max);
        void WriteUInt32(uint value);
        void WriteUInt32(uint value, uint min, uint max);
        void WriteInt64(long value);
        void WriteInt64(long value, long min, long max);
        void WriteUInt64(ulong value);
        void WriteDouble(double value);
        void WriteString(string value);
        void WriteBytes(byte[] value, int length);
        void WriteBytes(byte[] value, int offset, int length);
        void WriteSingle(float value);
        void WriteSingle(float value, float resolution);
        void WriteSingle(float value, float min, float max, float resolution);
        void WritePackedSingle(float value, float resolution, params int[] rangeBits);
        void WriteByteDelta(byte baseValue, byte value);
        void WriteSByteDelta(sbyte baseValue, sbyte value);
        /// <summary>
        /// Delta writes take the earlier value as baseValue, and expectUnchangedValue defaults to
        /// false here and in each implementer.
        /// </summary>
        void WriteInt16Delta(short baseValue, short value, bool expectUnchangedValue = false);
        void WriteUInt16Delta(ushort baseValue, ushort value, bool expectUnchangedValue = false);
        void WriteStringDelta(string baseValue, string value);
        void WriteInt32Delta(int baseValue, int value, bool expectUnchangedValue = false);
        void WriteUInt32Delta(uint baseValue, uint value, bool expectUnchangedValue = false);
        /// <summary>
        /// C# takes a default argument from the static type at the call site. A call made through
        /// IDataWriter therefore uses this default even if an implementer declares a different one.
        /// </summary>
        void WriteSingleDelta(float baseValue, float value, float resolution = DataWriter.THREE_DIGIT_RESOLUTION, bool expectUnchangedValue = false);
        void WriteDoubleDelta(double baseValue, double value);
        /// <summary>
        /// Writes the given number of bits of value and can leave a partial byte pending until
        /// AlignToByte or Flush.
        /// </summary>
        void WriteBits(uint value, int bits);
        void AlignToByte();
        /// <summary>
        /// Completes any pending bits; it is called before the output bytes are read.
        /// </summary>
        void Flush();
    }
}
