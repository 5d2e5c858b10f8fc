/*
 * Stores snapshots in a fixed array used as a ring under one lock. _next marks the slot for the
 * next write and _count the filled slots, and both lookups walk back from _next to go newest
 * first.
 */
using System;

namespace Neon.Core.Snapshot
{
    /// <summary>
    /// A ring of the last capacity snapshots; the oldest drops out when it is full.
    /// </summary>
    public sealed class SnapshotBuffer : ISnapshotBuffer
    {
        /// <summary>
        /// Its length is the capacity, which is fixed at construction.
        /// </summary>
        private WorldSnapshot[] _snapshots;
        /// <summary>
        /// The slot the next add overwrites; the newest snapshot sits one before it.
        /// </summary>
        private int _next;
        /// <summary>
        /// Grows up to the capacity and then stays there.
        /// </summary>
        private int _count;
        private object _lock = new object();

        public SnapshotBuffer(int capacity)
        {
            // A capacity of zero would make the modulo below divide by zero.
            if (capacity <= 0) { throw new ArgumentOutOfRangeException("capacity"); }
            _snapshots = new WorldSnapshot[capacity];
        }

        public int SnapshotCount { get { lock (_lock) return _count; } }

        public void AddSnapshot(WorldSnapshot snapshot)
        {
            // Refusing null keeps every counted slot non-null, which the sequence search relies
            // on.
            if (snapshot == null) { throw new ArgumentNullException("snapshot"); }

            lock (_lock)
            {
                _snapshots[_next] = snapshot;
                _next = (_next + 1) % _snapshots.Length;
                // Once the buffer is full, _count stays put and the slot at _next holds the oldest
                // snapshot, next to be overwritten.
                if (_count < _snapshots.Length) { _count++; }
            }
        }

        public WorldSnapshot FindRelative(int ticksBack)
        {
            lock (_lock)
            {
                // A negative ticksBack, or one reaching past what has been stored, gives null
                // rather than wrapping around.
                if (ticksBack < 0 || ticksBack >= _count) { return null; }
                // Adding twice the length keeps the dividend positive, since C#'s % keeps the
                // sign. Capacity 4 after 6 adds gives _next 2: ticksBack 0 maps to (2-1+8)%4 = 1,
                // the sixth add, and ticksBack 3 maps to 2, the oldest.
                int index = (_next - 1 - ticksBack + _snapshots.Length * 2) % _snapshots.Length;
                return _snapshots[index];
            }
        }

        public WorldSnapshot FindBySequence(SequenceNumber sequence)
        {
            lock (_lock)
            {
                for (int i = 0; i < _count; i++)
                {
                    int index = (_next - 1 - i + _snapshots.Length * 2) % _snapshots.Length;
                    // Scanning newest first, the first match returned is the newest snapshot with
                    // that sequence.
                    if (_snapshots[index].Sequence == sequence) { return _snapshots[index]; }
                }
            }
            // Reached when no stored snapshot matches, including when the buffer is still empty.
            return null;
        }
    }
}
