/*
 * Round-trip tests for the bit-packed DataWriter and DataReader. Written flushes a writer, copies
 * its used bytes, disposes it and opens a reader over the copy. The tests cover plain, ranged,
 * variable-length, packed and precision-limited values, then delta forms read against the same
 * base, then rewinding with ReaderState, then reading past the end.
 */
using Neon.Core.IO;
using Xunit;

namespace Game.Tests.NeonCore
{
    public sealed class DataReaderTests
    {
        /// <summary>
        /// Flush must come before the copy so pending bits reach the buffer. Only Length bytes are
        /// copied, so the reader sees exactly the written message. The copy is taken before
        /// Dispose, so the reader does not depend on the writer's buffer.
        /// </summary>
        private static DataReader Written(DataWriter writer)
        {
            writer.Flush();
            ByteBuffer buffer = writer.BaseWriter.InternalBuffer;
            byte[] bytes = new byte[buffer.Length];
            System.Array.Copy(buffer.InternalBuffer, bytes, bytes.Length);
            writer.Dispose();
            return DataReader.Get(bytes, bytes.Length);
        }

        [Fact]
        public void BitMessageReadsBackEqual()
        {
            DataWriter writer = DataWriter.Get();
            writer.WriteBool(true);
            writer.WriteByte(200);
            // Ranged overloads take the value and then the min and max. The reader must pass the
            // same bounds, as ReadByte(10, 20) does.
            writer.WriteByte(15, 10, 20);
            writer.WriteInt16(-1234);
            writer.WriteUInt16(65000);
            // The signed extremes check that variable-length forms keep the sign at their most
            // negative values.
            writer.WriteVarInt16(short.MinValue);
            writer.WriteVarUInt16(0x7f);
            writer.WriteVarInt32(int.MinValue);
            writer.WriteVarUInt32(300);
            writer.WritePackedUInt32(2287);
            writer.WritePackedUInt32(67823);
            writer.WritePackedUInt64(ulong.MaxValue);
            writer.WriteInt32(-5, -10, 10);
            writer.WriteUInt32(0xDEADBEEF);
            writer.WriteInt64(long.MinValue + 7);
            // These bounds lie outside the int range, so the ranged 64-bit path is used with a
            // negative value.
            writer.WriteInt64(-3_000_000_000L, -5_000_000_000L, 5_000_000_000L);
            writer.WriteDouble(-1.5e300);
            writer.WriteString("héllo");
            // A null string reads back as string.Empty, not null.
            writer.WriteString(null);
            writer.WriteSingle(3.25f);
            // Written with a 0.01 precision and compared to two decimals, since an exact match is
            // not expected.
            writer.WriteSingle(-12.5f, 0.01f);
            writer.WriteSingle(270.0f, 0, 360, 0.01f);
            writer.WriteChar('Z');

            // The reads mirror the writes in order, overload and arguments. Any mismatch would
            // shift every value after it.
            using (DataReader reader = Written(writer))
            {
                Assert.True(reader.ReadBool());
                Assert.Equal(200, reader.ReadByte());
                Assert.Equal(15, reader.ReadByte(10, 20));
                Assert.Equal(-1234, reader.ReadInt16());
                Assert.Equal(65000, reader.ReadUInt16());
                Assert.Equal(short.MinValue, reader.ReadVarInt16());
                Assert.Equal(0x7f, reader.ReadVarUInt16());
                Assert.Equal(int.MinValue, reader.ReadVarInt32());
                Assert.Equal(300u, reader.ReadVarUInt32());
                Assert.Equal(2287u, reader.ReadPackedUInt32());
                Assert.Equal(67823u, reader.ReadPackedUInt32());
                Assert.Equal(ulong.MaxValue, reader.ReadPackedUInt64());
                Assert.Equal(-5, reader.ReadInt32(-10, 10));
                Assert.Equal(0xDEADBEEF, reader.ReadUInt32());
                Assert.Equal(long.MinValue + 7, reader.ReadInt64());
                Assert.Equal(-3_000_000_000L, reader.ReadInt64(-5_000_000_000L, 5_000_000_000L));
                Assert.Equal(-1.5e300, reader.ReadDouble());
                Assert.Equal("héllo", reader.ReadString());
                Assert.Equal(string.Empty, reader.ReadString());
                Assert.Equal(3.25f, reader.ReadSingle());
                Assert.Equal(-12.5f, reader.ReadSingle(0.01f), 2);
                Assert.Equal(270.0f, reader.ReadSingle(0, 360, 0.01f), 2);
                Assert.Equal('Z', reader.ReadChar());
            }
        }

        [Fact]
        public void DeltaFormsReadBackAgainstTheirBase()
        {
            DataWriter writer = DataWriter.Get();
            // The first of each pair is the base and the second the value. Equal pairs such as 5,
            // 5 check the unchanged case, and different pairs check the changed case.
            writer.WriteByteDelta(5, 5);
            writer.WriteByteDelta(5, 9);
            // Calls that pass true here pass the same true to the matching read.
            writer.WriteInt16Delta(100, 100, true);
            writer.WriteInt16Delta(100, -300);
            // The value 4 lies below its base 65530 for an unsigned type, so a negative change
            // must survive.
            writer.WriteUInt16Delta(65530, 4, true);
            writer.WriteInt32Delta(7, 7, true);
            // The largest possible change, from int.MaxValue to int.MinValue, must still read back
            // exactly.
            writer.WriteInt32Delta(int.MaxValue, int.MinValue, true);
            writer.WriteUInt32Delta(10, 3);
            // The delta is written with 0.01 precision, so the read is compared to three decimals.
            writer.WriteSingleDelta(1.5f, 2.25f, 0.01f, true);
            writer.WriteDoubleDelta(2.0, 2.0);
            writer.WriteDoubleDelta(2.0, -8.125);
            writer.WriteStringDelta("a", "a");
            writer.WriteStringDelta("a", "b");

            using (DataReader reader = Written(writer))
            {
                Assert.Equal(5, reader.ReadByteDelta(5));
                Assert.Equal(9, reader.ReadByteDelta(5));
                Assert.Equal(100, reader.ReadInt16Delta(100, true));
                Assert.Equal(-300, reader.ReadInt16Delta(100));
                Assert.Equal(4, reader.ReadUInt16Delta(65530, true));
                Assert.Equal(7, reader.ReadInt32Delta(7, true));
                Assert.Equal(int.MinValue, reader.ReadInt32Delta(int.MaxValue, true));
                Assert.Equal(3u, reader.ReadUInt32Delta(10));
                Assert.Equal(2.25f, reader.ReadSingleDelta(1.5f, 0.01f, true), 3);
                Assert.Equal(2.0, reader.ReadDoubleDelta(2.0));
                Assert.Equal(-8.125, reader.ReadDoubleDelta(2.0));
                Assert.Equal("a", reader.ReadStringDelta("a"));
                Assert.Equal("b", reader.ReadStringDelta("a"));
            }
        }

        [Fact]
        public void StateRewindLetsEachHandlerReadFromTheSamePoint()
        {
            DataWriter writer = DataWriter.Get();
            writer.WriteUInt16(3);
            writer.WriteVarInt32(-77);
            writer.WriteString("x");

            using (DataReader reader = Written(writer))
            {
                reader.ReadUInt16();
                // The state is captured after the UInt16, so restoring it returns to the start of
                // the var-int.
                DataReader.ReaderState state = reader.GetState();
                Assert.Equal(-77, reader.ReadVarInt32());
                Assert.Equal("x", reader.ReadString());
                reader.SetState(state);
                // After SetState the same -77 is read again, as a second handler would see it.
                Assert.Equal(-77, reader.ReadVarInt32());
            }
        }

        [Fact]
        public void ReadingPastTheMessageThrows()
        {
            DataWriter writer = DataWriter.Get();
            writer.WriteUInt32(1);

            using (DataReader reader = Written(writer))
            {
                reader.ReadUInt32();
                // The writer's flush after a full word adds one zero word, then the data ends.
                reader.ReadUInt32();
                // Both words are consumed, so even a single-bit read has nothing left and throws.
                Assert.Throws<System.IndexOutOfRangeException>(() => reader.ReadBool());
            }
        }
    }
}
