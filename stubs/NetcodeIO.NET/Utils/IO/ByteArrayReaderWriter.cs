// Small working replacement for Netcode.IO.NET's ByteArrayReaderWriter (the library is not served by NuGet): reads and writes values, low byte first, in a byte array.
using System;
using System.IO;

namespace NetcodeIO.NET.Utils.IO
{
    public sealed class ByteArrayReaderWriter : IDisposable
    {
        private MemoryStream _stream;
        private BinaryReader _reader;
        private BinaryWriter _writer;

        /// <summary>
        /// A reader/writer over the whole of buffer, starting at its beginning.
        /// </summary>
        public static ByteArrayReaderWriter Get(byte[] buffer)
        {
            if (buffer == null) { throw new ArgumentNullException("buffer"); }
            return new ByteArrayReaderWriter(buffer);
        }

        private ByteArrayReaderWriter(byte[] buffer)
        {
            _stream = new MemoryStream(buffer, 0, buffer.Length, true);
            _reader = new BinaryReader(_stream);
            _writer = new BinaryWriter(_stream);
        }

        public long ReadPosition { get { return _stream.Position; } }

        public void Write(byte value) { _writer.Write(value); }
        public void Write(ushort value) { _writer.Write(value); }
        public void Write(short value) { _writer.Write(value); }
        public void Write(uint value) { _writer.Write(value); }
        public void Write(int value) { _writer.Write(value); }
        public void Write(ulong value) { _writer.Write(value); }
        public void Write(long value) { _writer.Write(value); }
        public void Write(byte[] value) { _writer.Write(value); }

        public byte ReadByte() { return _reader.ReadByte(); }
        public ushort ReadUInt16() { return _reader.ReadUInt16(); }
        public short ReadInt16() { return _reader.ReadInt16(); }
        public uint ReadUInt32() { return _reader.ReadUInt32(); }
        public int ReadInt32() { return _reader.ReadInt32(); }
        public ulong ReadUInt64() { return _reader.ReadUInt64(); }
        public long ReadInt64() { return _reader.ReadInt64(); }

        public byte[] ReadBytes(int length)
        {
            byte[] bytes = _reader.ReadBytes(length);
            if (bytes.Length != length) { throw new EndOfStreamException(); }
            return bytes;
        }

        public void Dispose()
        {
            _writer.Flush();
            _stream.Dispose();
        }
    }
}
