using System;
using Neon.Core.Utils;
using System.Text;

namespace Neon.Core.IO
{
	/// <summary>
	/// Allows for efficiently writing and organizing data to be sent across the network boundry
	/// </summary>
	public sealed class DataWriter : IDisposable, IPoolable, IDataWriter
	{
		/// <summary>
		/// Bit widths tried in order by WriteSingle(value, resolution); the chosen index costs
		/// numBitsNeeded(0, 7) = 3 bits in front of the value.
		/// </summary>
		public static readonly int[] PACKED_FLOAT_RANGE = new int[] { 10, 12, 16, 20, 24, 28, 32 };
		public const float THREE_DIGIT_RESOLUTION = 0.001f;
		public const float FOUR_DIGIT_RESOLUTION = 0.0001f;

		/// <summary>
		/// The encoder and buffer are static and shared by every writer, so WriteString is not
		/// reentrant across threads.
		/// </summary>
		private static Encoding _encoding = new UTF8Encoding();
		/// <summary>
		/// 32768 bytes; WriteString rejects any string whose UTF-8 form is this long or longer.
		/// </summary>
		private static byte[] _encodingBuffer = new byte[1 << 15];

		private BufferWriter _writer;
		private ulong _scratch;
		private int _bitsWritten;
		private int _bitIndex;
		/// <summary>
		/// Set by every WriteBits and cleared by Flush, so a second Flush with no writes in between
		/// outputs nothing.
		/// </summary>
		private bool _flushNeeded;

		/// <summary>
		/// Retrieves a DataWriter from the pool, setting its internal buffer to the specified
		/// size
		/// </summary>
		public static DataWriter Get(ByteBuffer buffer)
		{
			// The pooled writer may keep scratch state from its last use; callers reset it before
			// writing if needed.
			var writer = ObjectPool<DataWriter>.Get();
			var buffWriter = BufferWriter.Get(buffer);
			writer._writer = buffWriter;
			return writer;
		}

		public static DataWriter Get()
		{
			var writer = ObjectPool<DataWriter>.Get();
			var buffWriter = BufferWriter.Get();
			writer._writer = buffWriter;
			return writer;
		}

		public int BitsWritten { get { return _bitsWritten; } }
		/// <summary>
		/// Rounds down, so 12 bits written reports 1 byte.
		/// </summary>
		public int BytesWritten { get { return _bitsWritten / 8; } }
		public uint Position { get { return (uint)_writer.Position; } }
		public BufferWriter BaseWriter { get { return _writer; } }
		public bool IsPooled { get; set; }

		/// <summary>
		/// Resets the writer for reuse
		/// </summary>
		public void Reset()
		{
			// Only the bit state is cleared; the BufferWriter and its position are left as they
			// are.
			_bitsWritten = 0;
			_scratch = 0;
			_bitIndex = 0;
			_flushNeeded = false;
		}

		/// <summary>
		/// Dispose method for returning the instance back to the pool
		/// </summary>
		public void Dispose()
		{
			// The BufferWriter is released with this writer, so it must not be used after Dispose.
			_writer?.Dispose();
			_writer = null;
			ObjectPool<DataWriter>.Return(this);
		}

		/// <summary>
		/// Writes a boolean into the stream using 1 bit
		/// </summary>
		public void WriteBool(bool value) { WriteBits(value ? 1u : 0u, 1); }

		/// <summary>
		/// Packs a character into the stream using
		/// 16-bits
		/// </summary>
		public void WriteChar(char value) { WriteBits(value, 16); }

		/// <summary>
		/// Writes the entire value of a byte into the stream using
		/// 8-bits
		/// </summary>
		public void WriteByte(byte value) { WriteBits(value, 8); }

		/// <summary>
		/// Writes a range of values in the inclusive interval [min, max]
		/// from a byte using the minimum number of bits possible
		/// </summary>
		public void WriteByte(byte value, byte min, byte max)
		{
			// Equal bounds are rejected, so a range always needs at least one bit.
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }
			if (value < min || value > max) { throw new ArgumentOutOfRangeException("value"); }

			// Bits come from the span max - min; e.g. [10, 20] gives floor(log2 10) + 1 = 4 bits
			// and 15 goes out as 5.
			var numBits = numBitsNeeded(min, max);
			WriteBits((uint)(value - min), numBits);
		}

		/// <summary>
		/// Writes the entire value of a byte into the stream using
		/// 8-bits
		/// </summary>
		public void WriteSByte(sbyte value) { WriteBits((uint)value, 8); }

		/// <summary>
		/// Writes the entire value of a 16-bit signed integer using 16-bits
		/// </summary>
		public void WriteInt16(short value) { WriteBits((uint)value, 16); }

		/// <summary>
		/// Writes the entire value of a 16-bit unsigned integer using 16-bits
		/// </summary>
		public void WriteUInt16(ushort value) { WriteBits((uint)value, 16); }

		/// <summary>
		/// Writes the absolute value of the specified signed short into the stream
		/// using a variable number of bits based on the magnitude of the value. Use this
		/// when you want to optimize bandwidth to save bits by using smaller values
		/// </summary>
		public void WriteVarInt16(short value)
		{
			//! Write the signed bit
			var flag = (value < 0) ? 1u : 0u;
			WriteBits(flag, 1);

			// Magnitude plus a separate sign bit; -5 writes sign 1 then 5. short.MinValue fits
			// after the ushort cast as 32768.
			var n = value < 0 ? value * -1 : value;
			WriteVarUInt16((ushort)n);
		}

		/// <summary>
		/// Writes an unsigned short using a variable number of bits based on its
		/// magnitude. Use this when you want to optimize bandwidth to save bits by
		/// using smaller values
		/// </summary>
		public void WriteVarUInt16(ushort value)
		{
			var flag = 0u;
			do
			{
				//! Determine if we have more bits to write
				//! after this
				flag = value < 0x7f ? 0u : 1u;
				WriteBits(flag, 1);

				//! Mask off the low 7 bits and write them
				var lower7 = value & 0x7fu;
				// Low group goes first; 300 is written as (1, 44) then (0, 2).
				WriteBits(lower7, 7);

				//! Shift is >> 7
				value >>= 7;
			} while (flag > 0);
		}

		/// <summary>
		/// Writes an unsigned integer using a variable number of bytes
		/// depending on the size of the value. Smaller values will make use
		/// of the full range of values that can fit in each byte
		/// </summary>
		public void WritePackedUInt32(uint value)
		{
			// Values 0-240 use a single byte, so a leading byte of 241 or more marks a longer
			// form.
			if (value <= 240) { WriteByte((byte)value); return; }

			if (value <= 2287)
			{
				// Lead bytes 241-248 carry the high part; 2287 gives (2047 / 256) + 241 = 248 and
				// then 255.
				WriteByte((byte)((value - 240) / 256 + 241));
				WriteByte((byte)((value - 240) % 256));
				return;
			}

			if (value <= 67823)
			{
				// 249 is followed by (value - 2288) big-endian in two bytes, covering up to 2288 +
				// 65535 = 67823.
				WriteByte(249);
				WriteByte((byte)((value - 2288) / 256));
				WriteByte((byte)((value - 2288) % 256));
				return;
			}

			if (value <= 16777215)
			{
				// Lead bytes 250 and up are followed by the raw value little-endian, one byte per
				// extra length step.
				WriteByte(250);
				WriteByte((byte)(value & 0xff));
				WriteByte((byte)((value >> 8) & 0xff));
				WriteByte((byte)((value >> 16) & 0xff));
				return;
			}

			//! Write max value otherwise
			WriteByte(251);
			WriteByte((byte)(value & 0xff));
			WriteByte((byte)((value >> 8) & 0xff));
			WriteByte((byte)((value >> 16) & 0xff));
			WriteByte((byte)((value >> 24) & 0xff));
		}

		/// <summary>
		/// Encodes an unsigned integer using a variable number of bytes
		/// depending on the size of the value. Smaller values will make use
		/// of the full range of values that can fit in each byte
		/// </summary>
		public void WritePackedUInt64(ulong value)
		{
			// Same layout as WritePackedUInt32 for values below 2^32, so both read back the same
			// way.
			if (value <= 240) { WriteByte((byte)value); return; }

			if (value <= 2287)
			{
				WriteByte((byte)((value - 240) / 256 + 241));
				WriteByte((byte)((value - 240) % 256));
				return;
			}

			if (value <= 67823)
			{
				WriteByte(249);
				WriteByte((byte)((value - 2288) / 256));
				WriteByte((byte)((value - 2288) % 256));
				return;
			}

			if (value <= 16777215)
			{
				WriteByte(250);
				WriteByte((byte)(value & 0xff));
				WriteByte((byte)((value >> 8) & 0xff));
				WriteByte((byte)((value >> 16) & 0xff));
				return;
			}

			if (value <= 4294967295)
			{
				WriteByte(251);
				WriteByte((byte)(value & 0xff));
				WriteByte((byte)((value >> 8) & 0xff));
				WriteByte((byte)((value >> 16) & 0xff));
				WriteByte((byte)((value >> 24) & 0xff));
				return;
			}

			if (value <= 1099511627775)
			{
				WriteByte(252);
				WriteByte((byte)(value & 0xff));
				WriteByte((byte)((value >> 8) & 0xff));
				WriteByte((byte)((value >> 16) & 0xff));
				WriteByte((byte)((value >> 24) & 0xff));
				WriteByte((byte)((value >> 32) & 0xff));
				return;
			}

			if (value <= 281474976710655)
			{
				WriteByte(253);
				WriteByte((byte)(value & 0xff));
				WriteByte((byte)((value >> 8) & 0xff));
				WriteByte((byte)((value >> 16) & 0xff));
				WriteByte((byte)((value >> 24) & 0xff));
				WriteByte((byte)((value >> 32) & 0xff));
				WriteByte((byte)((value >> 40) & 0xff));
				return;
			}

			if (value <= 72057594037927935)
			{
				WriteByte(254);
				WriteByte((byte)(value & 0xff));
				WriteByte((byte)((value >> 8) & 0xff));
				WriteByte((byte)((value >> 16) & 0xff));
				WriteByte((byte)((value >> 24) & 0xff));
				WriteByte((byte)((value >> 32) & 0xff));
				WriteByte((byte)((value >> 40) & 0xff));
				WriteByte((byte)((value >> 48) & 0xff));
				return;
			}

			//! Write max value otherwise
			WriteByte(255);
			WriteByte((byte)(value & 0xff));
			WriteByte((byte)((value >> 8) & 0xff));
			WriteByte((byte)((value >> 16) & 0xff));
			WriteByte((byte)((value >> 24) & 0xff));
			WriteByte((byte)((value >> 32) & 0xff));
			WriteByte((byte)((value >> 40) & 0xff));
			WriteByte((byte)((value >> 48) & 0xff));
			WriteByte((byte)((value >> 56) & 0xff));
		}

		/// <summary>
		/// Writes the absolute value of the specified signed integer into the stream
		/// using a variable number of bits based on the magnitude of the value. Use this
		/// when you want to optimize bandwidth to save bits by using smaller values
		/// </summary>
		public void WriteVarInt32(int value)
		{
			//! Write the signed bit
			var flag = (value < 0) ? 1u : 0u;
			WriteBits(flag, 1);

			// int.MinValue times -1 overflows back to itself, and the uint cast then gives
			// 2147483648, its magnitude.
			var n = value < 0 ? value * -1 : value;
			WriteVarUInt32((uint)n);
		}

		/// <summary>
		/// Writes an unsigned integer using a variable number of bits based on its
		/// magnitude. Use this when you want to optimize bandwidth to save bits by
		/// using smaller values
		/// </summary>
		public void WriteVarUInt32(uint value)
		{
			var flag = 0u;
			do
			{
				//! Determine if we have more bits to write
				//! after this
				flag = value < 0x7f ? 0u : 1u;
				WriteBits(flag, 1);

				//! Mask off the low 7 bits and write them
				var lower7 = value & 0x7f;
				WriteBits(lower7, 7);

				//! Shift is >> 7
				value >>= 7;
			} while (flag > 0);
		}

		/// <summary>
		/// Writes the value still packed in the inclusive range of [min, max]
		/// using the minimum number of bits possible
		/// </summary>
		public void WriteUInt16(ushort value, ushort min, ushort max)
		{
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }
			if (value < min || value > max) { throw new ArgumentOutOfRangeException("value"); }

			// E.g. [0, 1000] needs floor(log2 1000) + 1 = 10 bits.
			var numBits = numBitsNeeded(min, max);
			WriteBits((uint)(value - min), numBits);
		}

		/// <summary>
		/// Writes a 32-bit signed integer into the stream using 32-bits
		/// </summary>
		public void WriteInt32(int value) { WriteBits((uint)value, 32); }

		/// <summary>
		/// Writes the value still packed in the inclusive range of [min, max]
		/// using the minimum number of bits possible
		/// </summary>
		public void WriteInt32(int value, int min, int max)
		{
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }
			if (value < min || value > max) { throw new ArgumentOutOfRangeException("value"); }

			var numBits = numBitsNeeded(min, max);
			var packed = (uint)(value - min);
			WriteBits(packed, numBits);
		}

		/// <summary>
		/// Writes a 32-bit unsigned integer into the stream using 32-bits
		/// </summary>
		public void WriteUInt32(uint value) { WriteBits(value, 32); }

		/// <summary>
		/// Writes the value still packed in the inclusive range of [min, max]
		/// using the minimum number of bits possible
		/// </summary>
		public void WriteUInt32(uint value, uint min, uint max)
		{
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }
			if (value < min || value > max) { throw new ArgumentOutOfRangeException("value"); }

			var numBits = numBitsNeeded(min, max);
			WriteBits(value - min, numBits);
		}

		/// <summary>
		/// Writes the entire value of a 64-bit signed integeer using
		/// 64-bits
		/// </summary>
		public void WriteInt64(long value)
		{
			// Low word first, then high word; a reader must take them in that order.
			WriteUInt32((uint)(value & 0xFFFFFFFFL));
			WriteUInt32((uint)(value >> 32));
		}

		/// <summary>
		/// Writes a range of values in the inclusive interval [min, max]
		/// from a signed long using the minimum number of bits possible
		/// </summary>
		public void WriteInt64(long value, long min, long max)
		{
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }
			if (value < min || value > max) { throw new ArgumentOutOfRangeException("value"); }

			// Spans above 2^32 split into a low 32-bit chunk and a high chunk of numBits - 32
			// bits.
			var numBits = numBitsNeeded(min, max);
			var packed = value - min;
			WriteBits((uint)(packed & 0xFFFFFFFFL), Math.Min(32, (int)numBits));

			if (numBits > 32)
			{
				WriteBits((uint)(packed >> 32), numBits - 32);
			}
		}

		/// <summary>
		/// Writes the entire value of a 64-bit unsigned integeer using
		/// 64-bits
		/// </summary>
		public void WriteUInt64(ulong value)
		{
			WriteUInt32((uint)(value & 0xFFFFFFFFL));
			WriteUInt32((uint)(value >> 32));
		}

		/// <summary>
		/// Writes a 64-bit floating point into the stream
		/// </summary>
		public void WriteDouble(double value)
		{
			// Raw IEEE bits, so NaN and infinities go through unchanged.
			var n = NumericConversion.ToInt64(value);
			WriteUInt64(n);
		}

		/// <summary>
		/// Writes the specified string into the stream using the minimum number
		/// of bytes. Encoding is supported using UTF8
		/// </summary>
		public void WriteString(string value)
		{
			// Null and empty both write a zero length, so a reader gets the same thing back for
			// either.
			if (string.IsNullOrEmpty(value)) { WriteVarUInt32(0); return; }

			var numBytes = _encoding.GetByteCount(value);
			// The length check comes before any bits are written, so a rejected string leaves the
			// stream untouched.
			if (numBytes >= _encodingBuffer.Length)
			{
				throw new IndexOutOfRangeException(string.Format(
					"String length exceeds the maximum size of {0} bytes",
					_encodingBuffer.Length));
			}

			// The length prefix counts bytes, not characters; "é" is one character but a length of
			// 2.
			WriteVarUInt32((uint)numBytes);
			var actualBytes = _encoding.GetBytes(value, 0, value.Length, _encodingBuffer, 0);
			if (actualBytes > 0)
			{
				WriteBytes(_encodingBuffer, actualBytes);
			}
		}

		/// <summary>
		/// Writes the specified byte array to the stream. The stream is
		/// aligned to the nearest byte before the bytes are written
		/// </summary>
		public void WriteBytes(byte[] value, int length)
		{
			WriteBytes(value, 0, length);
		}

		/// <summary>
		/// Writes the specified byte array to the stream. The stream is
		/// aligned to the nearest byte before the bytes are written
		/// </summary>
		public void WriteBytes(byte[] value, int offset, int length)
		{
			// Zero length throws, which is why WriteString skips this call when it has no bytes.
			if (length <= 0) { throw new ArgumentOutOfRangeException("length"); }
			if (offset < 0 || offset >= value.Length) { throw new ArgumentOutOfRangeException("offset"); }
			if ((offset + length) > value.Length) { throw new ArgumentOutOfRangeException("length"); }
			// Alignment is based on _bitsWritten, so padding bits of 0 come before the first byte.
			AlignToByte();

			for(var i = 0; i < length; ++i)
			{
				WriteByte(value[offset + i]);
			}
		}

		/// <summary>
		/// Writes the entire value of a single into the stream using
		/// 32-bits
		/// </summary>
		public void WriteSingle(float value)
		{
			// Raw 32-bit pattern of the float, not a rounded integer.
			var numBits = NumericConversion.ToInt32(value);
			WriteUInt32(numBits);
		}

		/// <summary>
		/// Writes the specified floating point number using bit-packing
		/// </summary>
		public void WriteSingle(float value, float resolution)
		{
			WritePackedSingle(value, resolution, PACKED_FLOAT_RANGE);
		}

		/// <summary>
		/// Packs a floating point value given a value range in the inclusive interval [min, max]
		/// and a resolution to specify the how many decimal places to store. 
		/// Internally, this method is similar to the WriteInt32/64 packing version. The value will
		/// be normalized to the specified range interval, and the tick units of the provided resolution
		/// are used to determine how many discrete units make up the range, which is then passed into
		/// the numBitsNeeded function to determine the total amount of bits required for the value
		/// </summary>
		public void WriteSingle(float value, float min, float max, float resolution)
		{
			if (resolution <= 0) { throw new ArgumentException("You must provide a positive value greater than zero for the resolution"); }
			if (min >= max) { throw new ArgumentOutOfRangeException("min"); }
			if (value < min || value > max) { throw new ArgumentOutOfRangeException("value"); }

			var coordsRange = (max - min);
			// E.g. [0, 10] at 0.001 gives 10000 units, so numBitsNeeded(0, 10000) = 14 bits.
			var numDiscreteUnits = (coordsRange) / resolution;
			var units = (uint)Math.Ceiling(numDiscreteUnits);
			var numBits = numBitsNeeded(0, units);

			if (numBits > 32) { throw new ArgumentException(string.Format(
				"The range [{0:F3}, {1:F3}] with a resolution of {2:F5} cannot be stored in 32 bits",
				min, max, resolution)); }

			// Above this unit count float steps no longer match the resolution, so the call
			// refuses rather than lose precision.
			if (numDiscreteUnits > 6.5535e+08)
			{
				throw new ArgumentException(string.Format(
					"Cannot store a value in the range [{0:F3}, {1:F3}] with a resolution of {2:F5} due to floating point imprecision",
					min, max, resolution));
			}

			// Clamping keeps rounding error at the ends from giving a value outside [0, units].
			var normalized = MathUtils.Clamp((value - min) / coordsRange, 0.0f, 1.0f);
			// The cast truncates, so a value just below a tick boundary is stored as the lower
			// tick.
			var packed = (uint)(normalized * units);
			WriteBits(packed, numBits);
		}

		/// <summary>
		/// Packs a floating-point number by attempting to pack it into as few bits as possible.
		/// This method will work with any floating-point number, essentially matching the functionality of WriteSingle() above but
		/// will attempt to pack the number using a smaller number of bits. It requires two additional arguments:
		/// 
		/// First is the floating-point precision, like WriteSingle() above. This determines at what granularity the number is packed to.
		/// Second is the, "precision bit range". These are a set of powers of two, using the specified precision and packing it into ranges with one additional bit. So if
		/// the precision is 0.01 (two decimal places) and the first precision bit range is 16. The range of numbers packed by this would be [-163.83, 163.83], but it would pack
		/// it into 16 bits instead of 32. Additional bit range checks may be provided, but typically two are enough to handle any floating point number that would be
		/// needed in a game. You can pass 32 and 64 bit ranges too to effectively match WriteSingle() with a resolution of 0.01, but this function will write additional 
		/// bits to help identify the size of the packed number, which isn't needed by WriteSingle()
		/// </summary>
		public void WritePackedSingle(float value, float resolution, params int[] rangeBits)
		{
			if (rangeBits == null || rangeBits.Length == 0) { throw new ArgumentException("You must specify a range for this function"); }

			// Index of the chosen range is sent first; with 7 ranges this is 3 bits.
			var bitsForLen = numBitsNeeded(0, rangeBits.Length);
			var neg = (value < 0);
			var val = Math.Abs(value);
			for (var i = 0; i < rangeBits.Length; i++)
			{
				if (rangeBits[i] <= 0 || rangeBits[i] > 32) { throw new ArgumentException("Range bits need to be a positive value between 0 and 32"); }

				// E.g. 16 bits at 0.01 gives 65535 * 0.01 * 0.5 = 327.675 as the largest
				// magnitude.
				var nextMaxValue = ((1L << rangeBits[i]) - 1) * resolution * 0.5f;
				if (val <= nextMaxValue)
				{
					// Layout is range index, sign bit, then the magnitude packed in [0,
					// nextMaxValue].
					WriteBits((uint)i, bitsForLen);
					WriteBits(neg ? 1u : 0u, 1);
					WriteSingle(val, 0, nextMaxValue, resolution);
					return;
				}
			}

			var lastBit = rangeBits[rangeBits.Length - 1];
			throw new ArgumentException(string.Format(
				"The value {0}f cannot be stored in {1} bits at a resolution of {2}f", 
				value, lastBit, resolution));
		}

		/// <summary>
		/// Byte delta-write implementation
		/// </summary>
		public void WriteByteDelta(byte baseValue, byte value)
		{
			// Changed flag comes first; an unchanged byte costs one bit.
			WriteBool(baseValue != value);
			if (baseValue != value)
			{
				WriteByte(value);
			}
		}

		/// <summary>
		/// SByte delta-write implementation
		/// </summary>
		public void WriteSByteDelta(sbyte baseValue, sbyte value)
		{
			WriteBool(baseValue != value);
			if (baseValue != value)
			{
				WriteSByte(value);
			}
		}

		/// <summary>
		/// Int16 delta-write implementation. To optimize the delta-compression further,
		/// you can explicitly set the expectUnchangedValue to true, which means that
		/// this delta-write implementation will write a single bit flag as to whether
		/// the value is unchanged. In practice, this means that if the value is not
		/// changed from its prior state, this method will only end up writing a single
		/// bit. If it is changed, it will increase the size of the output by an extra bit
		/// </summary>
		public void WriteInt16Delta(short baseValue, short value, bool expectUnchangedValue = false)
		{
			if (expectUnchangedValue)
			{
				WriteBool(baseValue != value);
				if (baseValue != value)
				{
					// The difference is wrapped to short before encoding, so the reader has to add
					// it back with the same wrap.
					WriteVarInt16((short)(value - baseValue));
				}
			}
			else
			{
				// Without the flag an unchanged value still costs 9 bits (sign, continuation,
				// seven zero bits).
				WriteVarInt16((short)(value - baseValue));
			}
		}

		/// <summary>
		/// UInt16 delta-write implementation. To optimize the delta-compression further,
		/// you can explicitly set the expectUnchangedValue to true, which means that
		/// this delta-write implementation will write a single bit flag as to whether
		/// the value is unchanged. In practice, this means that if the value is not
		/// changed from its prior state, this method will only end up writing a single
		/// bit. If it is changed, it will increase the size of the output by an extra bit
		/// </summary>
		public void WriteUInt16Delta(ushort baseValue, ushort value, bool expectUnchangedValue = false)
		{
			if (expectUnchangedValue)
			{
				WriteBool(baseValue != value);
				if (baseValue != value)
				{
					WriteVarUInt16((ushort)(value - baseValue));
				}
			}
			else
			{
				WriteVarUInt16((ushort)(value - baseValue));
			}
		}

		/// <summary>
		/// String delta-write implementation
		/// </summary>
		public void WriteStringDelta(string baseValue, string value)
		{
			// Reference inequality on string is value comparison in C#, so an equal copy still
			// counts as unchanged.
			WriteBool(baseValue != value);
			if (baseValue != value)
			{
				WriteString(value);
			}
		}

		/// <summary>
		/// Int delta-write implementation. To optimize the delta-compression further,
		/// you can explicitly set the expectUnchangedValue to true, which means that
		/// this delta-write implementation will write a single bit flag as to whether
		/// the value is unchanged. In practice, this means that if the value is not
		/// changed from its prior state, this method will only end up writing a single
		/// bit. If it is changed, it will increase the size of the output by an extra bit
		/// </summary>
		public void WriteInt32Delta(int baseValue, int value, bool expectUnchangedValue = false)
		{
			if (expectUnchangedValue)
			{
				if (baseValue == value) { WriteBool(false); return; }
				WriteBool(true);
			}

			// value - baseValue can overflow and wrap; the reader must add back with the same wrap
			// to recover value.
			WriteVarInt32(value - baseValue);
		}

		/// <summary>
		/// UInt32 delta-write implementation. To optimize the delta-compression further,
		/// you can explicitly set the expectUnchangedValue to true, which means that
		/// this delta-write implementation will write a single bit flag as to whether
		/// the value is unchanged. In practice, this means that if the value is not
		/// changed from its prior state, this method will only end up writing a single
		/// bit. If it is changed, it will increase the size of the output by an extra bit
		/// </summary>
		public void WriteUInt32Delta(uint baseValue, uint value, bool expectUnchangedValue = false)
		{
			if (expectUnchangedValue)
			{
				if (baseValue == value) { WriteBool(false); return; }
				WriteBool(true);
			}

			WriteVarUInt32(value - baseValue);
		}

		/// <summary>
		/// Floating-point delta-write implementation. To optimize the delta-compression further,
		/// you can explicitly set the expectUnchangedValue to true, which means that
		/// this delta-write implementation will write a single bit flag as to whether
		/// the value is unchanged. In practice, this means that if the value is not
		/// changed from its prior state, this method will only end up writing a single
		/// bit. If it is changed, it will increase the size of the output by an extra bit
		/// </summary>
		public void WriteSingleDelta(float baseValue, float value, float resolution = THREE_DIGIT_RESOLUTION, bool expectUnchangedValue = false)
		{
			// Both values are encoded at the same resolution so the delta is counted in whole
			// resolution steps.
			var baseCoordinates = MathUtils.EncodeFloat(baseValue, resolution);
			var encodedPartialCoordinates = MathUtils.EncodeFloat(value, resolution);
			WriteInt32Delta(baseCoordinates, encodedPartialCoordinates, expectUnchangedValue);
		}

		public void WriteDoubleDelta(double baseValue, double value)
		{
			// Exact bit comparison of doubles; NaN never equals itself, so a NaN value is always
			// sent.
			var valueChanged = (baseValue != value);
			WriteBool(valueChanged);
			if (valueChanged) { WriteDouble(value); }
		}

		/// <summary>
		/// The pending bit state, saved and restored by DataWriteMeasurer to try writes and undo
		/// them.
		/// </summary>
		internal struct BitState
		{
			internal ulong Scratch;
			internal int BitsWritten;
			internal int BitIndex;
			internal bool FlushNeeded;
		}

		internal BitState GetBitState()
		{
			return new BitState { Scratch = _scratch, BitsWritten = _bitsWritten, BitIndex = _bitIndex, FlushNeeded = _flushNeeded };
		}

		internal void SetBitState(BitState state)
		{
			_scratch = state.Scratch;
			_bitsWritten = state.BitsWritten;
			_bitIndex = state.BitIndex;
			_flushNeeded = state.FlushNeeded;
		}

		/// <summary>
		/// Truncates the specified value into a bit-range using the specified number
		/// of desired bits
		/// </summary>
		public void WriteBits(uint value, int bits)
		{
			if (bits <= 0 || bits > 32) { throw new ArgumentOutOfRangeException("bits"); }

			//! Create a max value to mask off the rest of the
			//! bits we don't care about
			var maxValue = (uint)((1L << bits) - 1);
			value &= maxValue;

			// Bits fill the 64-bit scratch from the top down; the first value written ends up in
			// the most significant bits.
			_scratch |= ((ulong)value << (64 - _bitIndex - bits));
			_bitIndex += bits;
			// Once 32 or more bits are pending the top word is output and the rest shifted up, so
			// at most 31 bits stay pending.
			if (_bitIndex >= 32)
			{
				//! Write leftover bits
				outputWord((uint)(_scratch >> 32));

				_scratch <<= 32;
				_bitIndex -= 32;
			}

			_bitsWritten += bits;
			_flushNeeded = true;
		}

		public void AlignToByte()
		{
			// Based on total bits written, which matches the scratch position because words are
			// output in 32-bit steps.
			var numBitsToAlign = _bitsWritten % 8;
			if (numBitsToAlign != 0)
			{
				WriteBits(0, 8 - numBitsToAlign);
			}
		}

		/// <summary>
		/// Flushes the internal scratch buffer if it needs
		/// </summary>
		public void Flush()
		{
			if (!_flushNeeded) { return; }
			_flushNeeded = false;

			//! Write last byte first if there's any leftover bits
			//! which should be guranteed to be a multiple of 8
			if (_bitIndex != 0)
			{
				outputWord((uint)(_scratch >> 32));
				_scratch = 0;
				_bitIndex = 0;
			}
			else
			{
				// With nothing pending this still writes a zero word, adding 4 bytes after a write
				// that ended exactly on a word.
				outputWord(0); //! The scratch buffer is full
			}
		}

		private void outputWord(uint val)
		{
			_writer.WriteUInt32(val);
		}

		private byte numBitsNeeded(long lowValue, long highValue, float resolution)
		{
			var range = (highValue - lowValue);
			// Overload with a resolution; e.g. [0, 10] at 0.5 is 20 steps and 5 bits.
			var steps = (uint)Math.Ceiling((double)(range / resolution));
			return numBitsNeeded(0, steps);
		}

		private byte numBitsNeeded(long lowValue, long highValue)
		{
			// Assumes highValue > lowValue; a zero span gives log of 0 and is excluded by the
			// callers' min >= max checks. E.g. span 255 gives 8 bits, span 256 gives 9.
			return (byte)(Math.Floor(Math.Log(highValue - lowValue, 2)) + 1);
		}
	}

	/// <summary>
	/// Utility for converting signed integers and floating-point values
	/// to unsigned types
	/// </summary>
	static class NumericConversion
    {
        /// <summary>
        /// All fields share offset 0, so writing one and reading another reinterprets the same
        /// bytes without conversion.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        private struct IntegerFloatUnion
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public float floatValue;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public uint intValue;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public double doubleValue;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public ulong longValue;
        }

        public static uint IntToUnsigned(int n)
        {
            // Zig-zag mapping: 0, -1, 1, -2 become 0, 1, 2, 3, so small magnitudes of either sign
            // stay small.
            return (uint)((n << 1) ^ (n >> 31));
        }

        public static int UnsignedToInt(uint n)
        {
            // Inverse of IntToUnsigned; 3 maps back to -2.
            return (int)((n >> 1) ^ (-(int)(n & 1)));
        }

        public static uint ToInt32(float value)
        {
            var union = new IntegerFloatUnion();
            union.floatValue = value;
            return union.intValue;
        }

        public static ulong ToInt64(double value)
        {
            var union = new IntegerFloatUnion();
            union.doubleValue = value;
            return union.longValue;
        }

        public static float ToSingle(uint value)
        {
            var union = new IntegerFloatUnion();
            union.intValue = value;
            return union.floatValue;
        }

        public static double ToDouble(ulong value)
        {
            var union = new IntegerFloatUnion();
            union.longValue = value;
            return union.doubleValue;
        }
    }
}
