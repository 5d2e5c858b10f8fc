using System.Collections.Generic;

namespace Neon.Core.Utils
{
    /// <summary>
    /// Priority queue for entity updates. Dequeue drains the current order; items enqueued meanwhile
    /// wait until UpdateQueue, which merges them in, but items at the top come next at once. Items
    /// still waiting at UpdateQueue gain priority, so nothing waits forever behind busier items.
    /// </summary>
    public sealed class BubblingPriorityQueue<T>
    {
        private struct Entry
        {
            public T Item;
            public int Priority;
            public bool AtTop;
        }

        private List<Entry> _queue = new List<Entry>();
        private int _head;
        private List<Entry> _pending = new List<Entry>();
        private IEqualityComparer<T> _comparer = EqualityComparer<T>.Default;

        public int Count { get { return (_queue.Count - _head) + _pending.Count; } }

        /// <summary>
        /// Adds an item for the next UpdateQueue, or one at the top straight after the top items
        /// still to be dequeued. An item already queued is moved, not added twice.
        /// </summary>
        public void Enqueue(T item, int priority, bool atTop)
        {
            Remove(item);
            if (atTop)
            {
                int at = _head;
                while (at < _queue.Count && _queue[at].AtTop) { at++; }
                _queue.Insert(at, new Entry { Item = item, Priority = priority, AtTop = true });
                return;
            }
            _pending.Add(new Entry { Item = item, Priority = priority, AtTop = atTop });
        }

        public bool Dequeue(out T item)
        {
            if (_head >= _queue.Count)
            {
                item = default(T);
                return false;
            }

            item = _queue[_head].Item;
            _head++;
            return true;
        }

        public void Remove(T item)
        {
            for (int i = _head; i < _queue.Count; i++)
            {
                if (_comparer.Equals(_queue[i].Item, item))
                {
                    _queue.RemoveAt(i);
                    break;
                }
            }

            for (int i = 0; i < _pending.Count; i++)
            {
                if (_comparer.Equals(_pending[i].Item, item))
                {
                    _pending.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Raises the priority of every item not dequeued since the last update, merges the newly
        /// enqueued items and sorts: top items first, then by priority, oldest first on ties.
        /// </summary>
        public void UpdateQueue()
        {
            List<Entry> merged = new List<Entry>(Count);
            for (int i = _head; i < _queue.Count; i++)
            {
                Entry entry = _queue[i];
                if (!entry.AtTop) { entry.Priority++; }
                merged.Add(entry);
            }
            merged.AddRange(_pending);
            _pending.Clear();

            // Stable sort, so equal priorities keep the order they were queued in.
            Entry[] sorted = merged.ToArray();
            int[] order = new int[sorted.Length];
            for (int i = 0; i < order.Length; i++) { order[i] = i; }
            System.Array.Sort(order, (a, b) =>
            {
                if (sorted[a].AtTop != sorted[b].AtTop) { return sorted[a].AtTop ? -1 : 1; }
                if (sorted[a].Priority != sorted[b].Priority) { return sorted[b].Priority.CompareTo(sorted[a].Priority); }
                return a.CompareTo(b);
            });

            _queue.Clear();
            _head = 0;
            for (int i = 0; i < order.Length; i++)
                _queue.Add(sorted[order[i]]);
        }
    }
}
