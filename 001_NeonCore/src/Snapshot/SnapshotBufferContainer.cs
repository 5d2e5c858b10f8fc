/*
 * Fans each added snapshot out to every buffer it holds, in array order, and answers every query
 * from the first one alone.
 */
using System;

namespace Neon.Core.Snapshot
{
    /// <summary>
    /// Adds each snapshot to several buffers; lookups go to the first.
    /// </summary>
    public sealed class SnapshotBufferContainer : ISnapshotBuffer
    {
        private ISnapshotBuffer[] _buffers;

        public SnapshotBufferContainer(ISnapshotBuffer[] buffers)
        {
            // An empty array would leave no buffer to answer queries.
            if (buffers == null || buffers.Length == 0) { throw new ArgumentException("At least one buffer is needed", "buffers"); }
            _buffers = buffers;
        }

        /// <summary>
        /// Count and lookups reflect buffers[0] only, so the buffer that should answer goes first.
        /// </summary>
        public int SnapshotCount { get { return _buffers[0].SnapshotCount; } }

        public void AddSnapshot(WorldSnapshot snapshot)
        {
            // If one buffer throws, the buffers after it do not receive this snapshot.
            for (int i = 0; i < _buffers.Length; i++)
                _buffers[i].AddSnapshot(snapshot);
        }

        public WorldSnapshot FindRelative(int ticksBack)
        {
            return _buffers[0].FindRelative(ticksBack);
        }

        public WorldSnapshot FindBySequence(SequenceNumber sequence)
        {
            return _buffers[0].FindBySequence(sequence);
        }
    }
}
