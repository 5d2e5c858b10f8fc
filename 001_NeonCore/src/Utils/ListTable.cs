using System.Collections.Generic;

namespace Neon.Core.Utils
{
    /// <summary>
    /// Maps each key to a list of values (message type to handlers, command name to listeners).
    /// </summary>
    public sealed class ListTable<K, V>
    {
        private Dictionary<K, List<V>> _table = new Dictionary<K, List<V>>();

        public void AddValue(K key, V value)
        {
            List<V> list;
            if (!_table.TryGetValue(key, out list))
            {
                list = new List<V>();
                _table.Add(key, list);
            }
            list.Add(value);
        }

        public void RemoveValue(K key, V value)
        {
            List<V> list;
            if (_table.TryGetValue(key, out list))
                list.Remove(value);
        }

        /// <summary>
        /// The values under key; an empty list (never null) when there are none. Callers must not
        /// add to the list they get back.
        /// </summary>
        public List<V> GetList(K key)
        {
            List<V> list;
            if (!_table.TryGetValue(key, out list))
            {
                list = new List<V>();
                _table.Add(key, list);
            }
            return list;
        }
    }
}
