/*
 * Holds bytes in an array that only grows, doubling as needed, while Length marks how many are in
 * use. Clear resets Length but keeps the array and its contents.
 */
using System;

namespace Neon.Core.IO
{
    /// <summary>
    /// A growable byte array; Length counts the bytes in use.
    /// </summary>
    public sealed class ByteBuffer
    {
        private byte[] _buffer;
        private int _length;

        public ByteBuffer() : this(64)
        {
        }

        public ByteBuffer(int capacity)
        {
            // The capacity has to be positive, because doubling from 0 would never grow.
            if (capacity <= 0) { throw new ArgumentOutOfRangeException("capacity"); }
            _buffer = new byte[capacity];
        }

        public byte[] InternalBuffer { get { return _buffer; } }

        public int Length
        {
            get { return _length; }
            set
            {
                if (value < 0) { throw new ArgumentOutOfRangeException("value"); }
                EnsureCapacity(value);
                _length = value;
            }
        }

        public void EnsureCapacity(int size)
        {
            if (size <= _buffer.Length) { return; }

            int newSize = _buffer.Length;
            // Starting from 64, a request for 200 doubles to 128 and then 256; Array.Resize keeps
            // the existing bytes.
            while (newSize < size)
                newSize *= 2;
            Array.Resize(ref _buffer, newSize);
        }

        public void Clear()
        {
            _length = 0;
        }
    }
}
