using System;
using System.IO;
using Neon.Core.IO;

namespace Neon.Core.Snapshot
{
    /// <summary>
    /// A snapshot buffer that also records every snapshot added to a stream: per snapshot, its
    /// byte length (4 bytes, low byte first) and then its full serialization.
    /// </summary>
    public sealed class SerializableSnapshotBuffer : ISnapshotBuffer
    {
        private SnapshotBuffer _buffer;
        private Stream _stream;
        private object _lock = new object();

        public SerializableSnapshotBuffer(Stream stream, int capacity)
        {
            if (stream == null) { throw new ArgumentNullException("stream"); }
            _stream = stream;
            _buffer = new SnapshotBuffer(capacity);
        }

        public int SnapshotCount { get { return _buffer.SnapshotCount; } }

        public void AddSnapshot(WorldSnapshot snapshot)
        {
            _buffer.AddSnapshot(snapshot);

            lock (_lock)
            {
                // After Close the room may still finish a tick; that snapshot is not recorded.
                if (_stream == null) { return; }

                DataWriter writer = DataWriter.Get();
                snapshot.Serialize(writer);
                writer.Flush();
                ByteBuffer bytes = writer.BaseWriter.InternalBuffer;
                _stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                _stream.Write(bytes.InternalBuffer, 0, bytes.Length);
                writer.Dispose();
            }
        }

        public WorldSnapshot FindRelative(int ticksBack)
        {
            return _buffer.FindRelative(ticksBack);
        }

        public WorldSnapshot FindBySequence(SequenceNumber sequence)
        {
            return _buffer.FindBySequence(sequence);
        }

        /// <summary>
        /// Flushes and closes the recording stream.
        /// </summary>
        public void Close()
        {
            lock (_lock)
            {
                if (_stream == null) { return; }
                _stream.Flush();
                _stream.Dispose();
                _stream = null;
            }
        }
    }
}
