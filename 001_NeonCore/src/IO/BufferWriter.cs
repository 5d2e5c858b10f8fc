using System;
using Neon.Core.Utils;

namespace Neon.Core.IO
{
    /// <summary>
    /// Writes whole 32-bit words into a ByteBuffer, low byte first. Pooled: get one with Get and
    /// hand it back with Dispose.
    /// </summary>
    public sealed class BufferWriter : IDisposable, IPoolable
    {
        private ByteBuffer _buffer;
        private ByteBuffer _ownBuffer;
        private int _position;

        /// <summary>
        /// A writer over the given buffer, starting at its beginning.
        /// </summary>
        public static BufferWriter Get(ByteBuffer buffer)
        {
            if (buffer == null) { throw new ArgumentNullException("buffer"); }
            BufferWriter writer = ObjectPool<BufferWriter>.Get();
            writer._buffer = buffer;
            writer._buffer.Clear();
            writer._position = 0;
            return writer;
        }

        /// <summary>
        /// A writer over a buffer of its own, which it keeps for reuse.
        /// </summary>
        public static BufferWriter Get()
        {
            BufferWriter writer = ObjectPool<BufferWriter>.Get();
            if (writer._ownBuffer == null)
                writer._ownBuffer = new ByteBuffer();
            return Get(writer._ownBuffer, writer);
        }

        private static BufferWriter Get(ByteBuffer buffer, BufferWriter writer)
        {
            writer._buffer = buffer;
            writer._buffer.Clear();
            writer._position = 0;
            return writer;
        }

        public bool IsPooled { get; set; }

        /// <summary>
        /// Bytes written so far; setting it moves the write position (and the buffer's length).
        /// </summary>
        public int Position
        {
            get { return _position; }
            set
            {
                _buffer.Length = value;
                _position = value;
            }
        }

        public ByteBuffer InternalBuffer { get { return _buffer; } }

        public void WriteUInt32(uint value)
        {
            _buffer.Length = _position + 4;
            byte[] data = _buffer.InternalBuffer;
            data[_position] = (byte)(value & 0xff);
            data[_position + 1] = (byte)((value >> 8) & 0xff);
            data[_position + 2] = (byte)((value >> 16) & 0xff);
            data[_position + 3] = (byte)((value >> 24) & 0xff);
            _position += 4;
        }

        public void Reset()
        {
            _buffer = null;
            _position = 0;
        }

        public void Dispose()
        {
            ObjectPool<BufferWriter>.Return(this);
        }
    }
}
