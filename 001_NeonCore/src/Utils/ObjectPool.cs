using System.Collections.Generic;

namespace Neon.Core.Utils
{
    /// <summary>
    /// One shared pool per type. Safe to use from several threads (rooms tick on their own).
    /// </summary>
    public static class ObjectPool<T> where T : IPoolable, new()
    {
        private static readonly Stack<T> _pool = new Stack<T>();

        /// <summary>
        /// Takes an object from the pool, or makes a new one when the pool is empty.
        /// </summary>
        public static T Get()
        {
            T item;
            lock (_pool)
            {
                item = _pool.Count > 0 ? _pool.Pop() : new T();
            }

            item.IsPooled = false;
            return item;
        }

        /// <summary>
        /// Resets the object and puts it back. An object already in the pool is not added twice.
        /// </summary>
        public static void Return(T item)
        {
            if (item == null) { return; }

            lock (_pool)
            {
                if (item.IsPooled) { return; }
                item.Reset();
                item.IsPooled = true;
                _pool.Push(item);
            }
        }
    }
}
