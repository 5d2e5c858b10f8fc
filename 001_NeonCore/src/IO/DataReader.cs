/*
 * Decodes a bit-packed message. readWord pulls 32-bit little-endian words into a 64-bit scratch
 * value, and ReadBits takes each value from its top, so every typed Read takes a fixed or computed
 * number of bits in call order. Range reads size their fields with numBitsNeeded, variable-length
 * reads chain 7-bit groups, and delta reads check a flag bit before falling back to a base value.
 * Readers come from ObjectPool, and GetState and SetState save and return to a position.
 */
using System;
using System.Text;
using Neon.Core.Utils;

namespace Neon.Core.IO
{
	/// <summary>
	/// Reads what DataWriter wrote: 32-bit words, low byte first, whose bits are taken from the most
	/// significant end, in the same order and widths as each Write call.
	/// </summary>
	public sealed class DataReader : IDisposable, IPoolable
	{
		/// <summary>
		/// A read position, so several handlers can each read a message from the same point.
		/// </summary>
		public struct ReaderState
		{
			/// <summary>
			/// These copy the reader's position fields only, not its data or size, so a state
			/// restores a position only in the reader and buffer it came from.
			/// </summary>
			internal ulong Scratch;
			internal int ScratchBits;
			internal int BytePosition;
			internal int BitsRead;
		}

		private static Encoding _encoding = new UTF8Encoding();

		private byte[] _data;
		private int _size;
		private int _bytePosition;
		/// <summary>
		/// _scratchBits unread bits sit at the most significant end of _scratch; _bytePosition is
		/// the offset of the next word to load, and _bitsRead counts all bits consumed, which
		/// AlignToByte uses.
		/// </summary>
		private ulong _scratch;
		private int _scratchBits;
		private int _bitsRead;

		/// <summary>
		/// Retrieves a DataReader from the pool over the first size bytes of data
		/// </summary>
		public static DataReader Get(byte[] data, int size)
		{
			if (data == null) { throw new ArgumentNullException("data"); }
			if (size < 0 || size > data.Length) { throw new ArgumentOutOfRangeException("size"); }

			// Only the data and size are set here; the position fields are zero only if Reset has
			// run on this instance.
			var reader = ObjectPool<DataReader>.Get();
			reader._data = data;
			reader._size = size;
			return reader;
		}

		public bool IsPooled { get; set; }

		public int BitsRead { get { return _bitsRead; } }

		public void Reset()
		{
			_data = null;
			_size = 0;
			_bytePosition = 0;
			_scratch = 0;
			_scratchBits = 0;
			_bitsRead = 0;
		}

		/// <summary>
		/// Hands the reader back to the pool; it must not be used afterwards
		/// </summary>
		public void Dispose()
		{
			ObjectPool<DataReader>.Return(this);
		}

		public ReaderState GetState()
		{
			return new ReaderState { Scratch = _scratch, ScratchBits = _scratchBits, BytePosition = _bytePosition, BitsRead = _bitsRead };
		}

		public void SetState(ReaderState state)
		{
			_scratch = state.Scratch;
			_scratchBits = state.ScratchBits;
			_bytePosition = state.BytePosition;
			_bitsRead = state.BitsRead;
		}

		public bool ReadBool() { return ReadBits(1) != 0; }

		public char ReadChar() { return (char)ReadBits(16); }

		public byte ReadByte() { return (byte)ReadBits(8); }

		public byte ReadByte(byte min, byte max)
		{
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }
			return (byte)(ReadBits(numBitsNeeded(min, max)) + min);
		}

		/// <summary>
		/// Casting through byte keeps the bit pattern, so 0xFF reads as -1.
		/// </summary>
		public sbyte ReadSByte() { return (sbyte)(byte)ReadBits(8); }

		public short ReadInt16() { return (short)(ushort)ReadBits(16); }

		public ushort ReadUInt16() { return (ushort)ReadBits(16); }

		public ushort ReadUInt16(ushort min, ushort max)
		{
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }
			return (ushort)(ReadBits(numBitsNeeded(min, max)) + min);
		}

		public short ReadVarInt16()
		{
			var negative = ReadBits(1) != 0;
			var n = ReadVarUInt16();
			// A sign bit comes before the magnitude, so -5 is a 1 bit followed by the varint 5.
			return unchecked((short)(negative ? -n : n));
		}

		public ushort ReadVarUInt16()
		{
			uint value = 0;
			var shift = 0;
			uint flag;
			do
			{
				flag = ReadBits(1);
				// Each group is a continuation bit then 7 value bits, lowest group first. 300
				// arrives as flag 1 with 44, then flag 0 with 2, giving 44 | 2 << 7 = 300.
				value |= ReadBits(7) << shift;
				shift += 7;
			} while (flag > 0);

			return unchecked((ushort)value);
		}

		public uint ReadPackedUInt32()
		{
			return (uint)ReadPackedUInt64();
		}

		public ulong ReadPackedUInt64()
		{
			ulong lead = ReadByte();
			// A lead byte up to 240 is the value itself. Leads 241 to 248 add one byte and cover
			// 240 to 2287, so lead 241 then 16 gives 256. Lead 249 adds two bytes and covers 2288
			// to 67823.
			if (lead <= 240) { return lead; }

			if (lead <= 248)
			{
				return (lead - 241) * 256 + ReadByte() + 240;
			}

			if (lead == 249)
			{
				ulong high = ReadByte();
				ulong low = ReadByte();
				return 2288 + high * 256 + low;
			}

			// 250 to 255 are followed by 3 to 8 bytes, low byte first.
			var numBytes = (int)(lead - 247);
			ulong value = 0;
			for (var i = 0; i < numBytes; i++)
			{
				value |= (ulong)ReadByte() << (8 * i);
			}
			return value;
		}

		public int ReadVarInt32()
		{
			var negative = ReadBits(1) != 0;
			var n = ReadVarUInt32();
			return unchecked(negative ? -(int)n : (int)n);
		}

		public uint ReadVarUInt32()
		{
			uint value = 0;
			var shift = 0;
			uint flag;
			do
			{
				flag = ReadBits(1);
				var lower7 = ReadBits(7);
				// C# masks a uint shift count to its low 5 bits, so without this guard a group at
				// shift 35 would land at shift 3; such groups are read and dropped.
				if (shift < 32) { value |= lower7 << shift; }
				shift += 7;
			} while (flag > 0);

			return value;
		}

		public int ReadInt32() { return (int)ReadBits(32); }

		public int ReadInt32(int min, int max)
		{
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }
			// Adding min as a uint wraps to the right result for negative ranges. For -10 to 10, 5
			// bits are read, and a raw 3 gives 3 + (uint)-10, which is -7 as an int.
			return unchecked((int)(ReadBits(numBitsNeeded(min, max)) + (uint)min));
		}

		public uint ReadUInt32() { return ReadBits(32); }

		public uint ReadUInt32(uint min, uint max)
		{
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }
			return ReadBits(numBitsNeeded(min, max)) + min;
		}

		public long ReadInt64()
		{
			return (long)ReadUInt64();
		}

		public long ReadInt64(long min, long max)
		{
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }

			var numBits = numBitsNeeded(min, max);
			// The low 32 bits come first and any remaining high bits after them, so a 41-bit range
			// reads 32 bits, then 9 bits shifted up by 32.
			ulong packed = ReadBits(Math.Min(32, (int)numBits));
			if (numBits > 32)
			{
				packed |= (ulong)ReadBits(numBits - 32) << 32;
			}
			return unchecked(min + (long)packed);
		}

		public ulong ReadUInt64()
		{
			// Low word first, as WriteUInt64 writes it.
			ulong low = ReadUInt32();
			ulong high = ReadUInt32();
			return low | (high << 32);
		}

		public double ReadDouble()
		{
			return NumericConversion.ToDouble(ReadUInt64());
		}

		/// <summary>
		/// Null and empty strings were both written as length 0 and read back as empty.
		/// </summary>
		public string ReadString()
		{
			var numBytes = (int)ReadVarUInt32();
			// Returning here also keeps ReadBytes from being called, since it rejects a length of
			// 0.
			if (numBytes == 0) { return string.Empty; }

			var bytes = ReadBytes(numBytes);
			return _encoding.GetString(bytes, 0, numBytes);
		}

		/// <summary>
		/// Reads length bytes; the stream is aligned to the next byte first, as WriteBytes does.
		/// </summary>
		public byte[] ReadBytes(int length)
		{
			var bytes = new byte[length];
			ReadBytes(bytes, 0, length);
			return bytes;
		}

		public void ReadBytes(byte[] value, int offset, int length)
		{
			if (length <= 0) { throw new ArgumentOutOfRangeException("length"); }
			if (offset < 0 || offset >= value.Length) { throw new ArgumentOutOfRangeException("offset"); }
			if ((offset + length) > value.Length) { throw new ArgumentOutOfRangeException("length"); }
			AlignToByte();

			for (var i = 0; i < length; ++i)
			{
				value[offset + i] = ReadByte();
			}
		}

		public float ReadSingle()
		{
			return NumericConversion.ToSingle(ReadUInt32());
		}

		public float ReadSingle(float resolution)
		{
			return ReadPackedSingle(resolution, DataWriter.PACKED_FLOAT_RANGE);
		}

		public float ReadSingle(float min, float max, float resolution)
		{
			if (resolution <= 0) { throw new ArgumentException("You must provide a positive value greater than zero for the resolution"); }
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }

			// Same float arithmetic as WriteSingle, so both ends agree on the unit count.
			var coordsRange = (max - min);
			var numDiscreteUnits = (coordsRange) / resolution;
			// For 0 to 10 at resolution 0.5 there are 20 units and 5 bits; a raw 7 gives 7 / 20 =
			// 0.35 and so 3.5.
			var units = (uint)Math.Ceiling(numDiscreteUnits);
			var numBits = numBitsNeeded(0, units);

			var packed = ReadBits(numBits);
			var normalized = (float)packed / units;
			return min + normalized * coordsRange;
		}

		public float ReadPackedSingle(float resolution, params int[] rangeBits)
		{
			if (rangeBits == null || rangeBits.Length == 0) { throw new ArgumentException("You must specify a range for this function"); }

			var bitsForLen = numBitsNeeded(0, rangeBits.Length);
			// The range index takes numBitsNeeded(0, count) bits, which is 1 bit for one range and
			// 2 for three, and a sign bit follows it.
			var index = (int)ReadBits(bitsForLen);
			if (index >= rangeBits.Length) { throw new InvalidOperationException("Packed float range index out of range"); }
			var neg = ReadBits(1) != 0;

			// Magnitudes reach (2^bits - 1) times half the resolution; 8 bits at resolution 0.01
			// give 1.275.
			var maxValue = ((1L << rangeBits[index]) - 1) * resolution * 0.5f;
			var val = ReadSingle(0, maxValue, resolution);
			return neg ? -val : val;
		}

		public byte ReadByteDelta(byte baseValue)
		{
			// A set flag bit means a full new value follows; a clear one keeps the base.
			return ReadBool() ? ReadByte() : baseValue;
		}

		public sbyte ReadSByteDelta(sbyte baseValue)
		{
			return ReadBool() ? ReadSByte() : baseValue;
		}

		public short ReadInt16Delta(short baseValue, bool expectUnchangedValue = false)
		{
			// The flag bit is read only when expectUnchangedValue is true, so both ends must pass
			// the same setting. Otherwise a signed varint difference always follows: base 100 and
			// -3 give 97.
			if (expectUnchangedValue && !ReadBool()) { return baseValue; }
			return unchecked((short)(baseValue + ReadVarInt16()));
		}

		public ushort ReadUInt16Delta(ushort baseValue, bool expectUnchangedValue = false)
		{
			if (expectUnchangedValue && !ReadBool()) { return baseValue; }
			return unchecked((ushort)(baseValue + ReadVarUInt16()));
		}

		public string ReadStringDelta(string baseValue)
		{
			return ReadBool() ? ReadString() : baseValue;
		}

		public int ReadInt32Delta(int baseValue, bool expectUnchangedValue = false)
		{
			if (expectUnchangedValue && !ReadBool()) { return baseValue; }
			return unchecked(baseValue + ReadVarInt32());
		}

		public uint ReadUInt32Delta(uint baseValue, bool expectUnchangedValue = false)
		{
			if (expectUnchangedValue && !ReadBool()) { return baseValue; }
			return unchecked(baseValue + ReadVarUInt32());
		}

		/// <summary>
		/// The value comes back at the resolution it was written with.
		/// </summary>
		public float ReadSingleDelta(float baseValue, float resolution = DataWriter.THREE_DIGIT_RESOLUTION, bool expectUnchangedValue = false)
		{
			// MathUtils.EncodeFloat turns the base into integer units, the integer difference is
			// added, and the sum is decoded at the same resolution.
			var baseCoordinates = MathUtils.EncodeFloat(baseValue, resolution);
			var coordinates = ReadInt32Delta(baseCoordinates, expectUnchangedValue);
			return MathUtils.DecodeFloat(coordinates, resolution);
		}

		public double ReadDoubleDelta(double baseValue)
		{
			return ReadBool() ? ReadDouble() : baseValue;
		}

		/// <summary>
		/// Reads the next bits as an unsigned value, most significant bit first
		/// </summary>
		public uint ReadBits(int bits)
		{
			if (bits <= 0 || bits > 32) { throw new ArgumentOutOfRangeException("bits"); }

			if (_scratchBits < bits)
			{
				// A word is loaded only when too few bits remain, and it is placed just below the
				// unread bits. Starting empty, ReadBits(3) loads word w into the top 32 bits,
				// returns its highest 3 bits and leaves 29.
				_scratch |= (ulong)readWord() << (32 - _scratchBits);
				_scratchBits += 32;
			}

			var value = (uint)(_scratch >> (64 - bits));
			_scratch <<= bits;
			_scratchBits -= bits;
			_bitsRead += bits;
			return value;
		}

		public void AlignToByte()
		{
			// After 13 bits, 13 % 8 = 5, so 3 padding bits are skipped and reading resumes at bit
			// 16.
			var numBitsToAlign = _bitsRead % 8;
			if (numBitsToAlign != 0)
			{
				ReadBits(8 - numBitsToAlign);
			}
		}

		private uint readWord()
		{
			if (_bytePosition >= _size)
			{
				throw new IndexOutOfRangeException("Attempted to read past the end of the message");
			}

			// A short last word (the writer only outputs whole words) reads as zero-padded.
			uint word = 0;
			// Words are little-endian: the byte at _bytePosition becomes the lowest 8 bits.
			for (var i = 0; i < 4 && _bytePosition + i < _size; i++)
			{
				word |= (uint)_data[_bytePosition + i] << (8 * i);
			}
			_bytePosition += 4;
			return word;
		}

		private byte numBitsNeeded(long lowValue, long highValue)
		{
			// The bit count for values 0 to high - low is floor(log2(difference)) + 1, so a
			// difference of 100 needs 7 bits and a difference of 1 needs 1 bit.
			return (byte)(Math.Floor(Math.Log(highValue - lowValue, 2)) + 1);
		}
	}
}
