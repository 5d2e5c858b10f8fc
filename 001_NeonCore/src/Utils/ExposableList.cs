using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Neon.Core.Utils
{
    /// <summary>
    /// A list whose backing List is open to the engine (for loops without enumerators), with a
    /// read-only view for everyone else.
    /// </summary>
    public sealed class ExposableList<T>
    {
        /// <summary>
        /// The backing list; the engine reads its Count directly.
        /// </summary>
        internal List<T> _list;
        private ReadOnlyCollection<T> _readOnlyList;

        public ExposableList()
        {
            _list = new List<T>();
            _readOnlyList = new ReadOnlyCollection<T>(_list);
        }

        public T this[int index]
        {
            get { return _list[index]; }
            set { _list[index] = value; }
        }

        public int Count { get { return _list.Count; } }

        public List<T> InternalList { get { return _list; } }

        public ReadOnlyCollection<T> ReadOnlyList { get { return _readOnlyList; } }

        public void Add(T item) { _list.Add(item); }

        public bool Remove(T item) { return _list.Remove(item); }

        public void RemoveAt(int index) { _list.RemoveAt(index); }

        public int IndexOf(T item) { return _list.IndexOf(item); }

        public bool Contains(T item) { return _list.Contains(item); }

        public void Clear() { _list.Clear(); }
    }
}
