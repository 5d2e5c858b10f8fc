/*
 * Sizes data by running every write through a real DataWriter over a private buffer, so Position
 * gives the byte count the same calls produce in a real message. Each write method forwards
 * unchanged to that one writer, which keeps the two encodings from drifting apart. A caller takes
 * GetState before a tentative write, compares Position with its budget, and calls SetState to roll
 * back when the write does not fit. Reset rewinds to zero for the next measurement, and all of
 * this state belongs to one instance.
 */
using System;

namespace Neon.Core.IO
{
    /// <summary>
    /// Measures how many bytes writes would take, exactly as DataWriter would output them, so the
    /// server can fill a snapshot up to a size budget. GetState and SetState save and undo writes.
    /// </summary>
    public sealed class DataWriteMeasurer : IDataWriter
    {
        /// <summary>
        /// Where the measurer stood: the bytes output and the bits still pending.
        /// </summary>
        public struct MeasureState
        {
            /// <summary>
            /// The base writer's byte offset at capture time. It goes straight back into
            /// BaseWriter.Position, so a state is only meaningful on the measurer that produced it.
            /// </summary>
            internal int Position;
            /// <summary>
            /// Bits written but not yet completing a byte. Without them, rolling back to a point in
            /// the middle of a byte would keep the wrong partial bits.
            /// </summary>
            internal DataWriter.BitState Bits;
        }

        /// <summary>
        /// The writes really land here; 4096 is only its starting size.
        /// </summary>
        private ByteBuffer _buffer;
        /// <summary>
        /// Created once per measurer and reused across every Reset and SetState.
        /// </summary>
        private DataWriter _writer;

        public DataWriteMeasurer()
        {
            _buffer = new ByteBuffer(4096);
            _writer = DataWriter.Get(_buffer);
        }

        /// <summary>
        /// Bytes the writes so far would output.
        /// </summary>
        public uint Position { get { return _writer.Position; } }

        /// <summary>
        /// Resets the writer, then explicitly rewinds its base writer to offset 0, so the next
        /// measurement counts from zero bytes.
        /// </summary>
        public void Reset()
        {
            _writer.Reset();
            _writer.BaseWriter.Position = 0;
        }

        /// <summary>
        /// Captures both the byte offset and the pending bits. Restoring the offset alone would
        /// misplace a rollback that starts mid-byte.
        /// </summary>
        public MeasureState GetState()
        {
            return new MeasureState { Position = _writer.BaseWriter.Position, Bits = _writer.GetBitState() };
        }

        /// <summary>
        /// Example: GetState at 10 bytes, then a string write brings Position to 30. With a budget
        /// of 25, SetState returns Position to 10 as if the string had never been written.
        /// </summary>
        public void SetState(MeasureState state)
        {
            _writer.BaseWriter.Position = state.Position;
            _writer.SetBitState(state.Bits);
        }

        /// <summary>
        /// Forwards Flush so a measured sequence can end the same way a real write sequence does.
        /// </summary>
        public void Flush() { _writer.Flush(); }

        /// <summary>
        /// Each write below is a one-line forward with identical arguments, so every overload,
        /// including the ranged, packed and delta forms, is measured with DataWriter's own
        /// encoding.
        /// </summary>
        public void WriteBool(bool value) { _writer.WriteBool(value); }
        public void WriteChar(char value) { _writer.WriteChar(value); }
        public void WriteByte(byte value) { _writer.WriteByte(value); }
        public void WriteByte(byte value, byte min, byte max) { _writer.WriteByte(value, min, max); }
        public void WriteSByte(sbyte value) { _writer.WriteSByte(value); }
        public void WriteInt16(short value) { _writer.WriteInt16(value); }
        public void WriteUInt16(ushort value) { _writer.WriteUInt16(value); }
        public void WriteVarInt16(short value) { _writer.WriteVarInt16(value); }
        public void WriteVarUInt16(ushort value) { _writer.WriteVarUInt16(value); }
        public void WritePackedUInt32(uint value) { _writer.WritePackedUInt32(value); }
        public void WritePackedUInt64(ulong value) { _writer.WritePackedUInt64(value); }
        public void WriteVarInt32(int value) { _writer.WriteVarInt32(value); }
        public void WriteVarUInt32(uint value) { _writer.WriteVarUInt32(value); }
        public void WriteUInt16(ushort value, ushort min, ushort max) { _writer.WriteUInt16(value, min, max); }
        public void WriteInt32(int value) { _writer.WriteInt32(value); }
        public void WriteInt32(int value, int min, int max) { _writer.WriteInt32(value, min, max); }
        public void WriteUInt32(uint value) { _writer.WriteUInt32(value); }
        public void WriteUInt32(uint value, uint min, uint max) { _writer.WriteUInt32(value, min, max); }
        public void WriteInt64(long value) { _writer.WriteInt64(value); }
        public void WriteInt64(long value, long min, long max) { _writer.WriteInt64(value, min, max); }
        public void WriteUInt64(ulong value) { _writer.WriteUInt64(value); }
        public void WriteDouble(double value) { _writer.WriteDouble(value); }
        public void WriteString(string value) { _writer.WriteString(value); }
        public void WriteBytes(byte[] value, int length) { _writer.WriteBytes(value, length); }
        public void WriteBytes(byte[] value, int offset, int length) { _writer.WriteBytes(value, offset, length); }
        public void WriteSingle(float value) { _writer.WriteSingle(value); }
        public void WriteSingle(float value, float resolution) { _writer.WriteSingle(value, resolution); }
        public void WriteSingle(float value, float min, float max, float resolution) { _writer.WriteSingle(value, min, max, resolution); }
        /// <summary>
        /// The params array is passed through as the same array, not re-expanded.
        /// </summary>
        public void WritePackedSingle(float value, float resolution, params int[] rangeBits) { _writer.WritePackedSingle(value, resolution, rangeBits); }
        public void WriteByteDelta(byte baseValue, byte value) { _writer.WriteByteDelta(baseValue, value); }
        public void WriteSByteDelta(sbyte baseValue, sbyte value) { _writer.WriteSByteDelta(baseValue, value); }
        public void WriteInt16Delta(short baseValue, short value, bool expectUnchangedValue = false) { _writer.WriteInt16Delta(baseValue, value, expectUnchangedValue); }
        public void WriteUInt16Delta(ushort baseValue, ushort value, bool expectUnchangedValue = false) { _writer.WriteUInt16Delta(baseValue, value, expectUnchangedValue); }
        public void WriteStringDelta(string baseValue, string value) { _writer.WriteStringDelta(baseValue, value); }
        public void WriteInt32Delta(int baseValue, int value, bool expectUnchangedValue = false) { _writer.WriteInt32Delta(baseValue, value, expectUnchangedValue); }
        public void WriteUInt32Delta(uint baseValue, uint value, bool expectUnchangedValue = false) { _writer.WriteUInt32Delta(baseValue, value, expectUnchangedValue); }
        public void WriteSingleDelta(float baseValue, float value, float resolution = DataWriter.THREE_DIGIT_RESOLUTION, bool expectUnchangedValue = false) { _writer.WriteSingleDelta(baseValue, value, resolution, expectUnchangedValue); }
        public void WriteDoubleDelta(double baseValue, double value) { _writer.WriteDoubleDelta(baseValue, value); }
        /// <summary>
        /// Bit-level writes share the bit state that GetState and SetState save, so they roll back
        /// correctly too.
        /// </summary>
        public void WriteBits(uint value, int bits) { _writer.WriteBits(value, bits); }
        public void AlignToByte() { _writer.AlignToByte(); }
    }
}
