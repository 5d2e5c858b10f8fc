using System;
using System.Collections.Generic;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Logging;
using UnityEngine;

namespace Source.Game.UI
{
    /// <summary>
    /// The entries spawned under one root, of which at most one is maximized: toggling an entry
    /// maximizes it and minimizes the others, or minimizes it when it was maximized. Each toggle is
    /// passed on through MaximizeToggled once the states are set.
    /// </summary>
    public sealed class MaximizableList<T> where T : MonoBehaviour, IPoolable, IMaximizableListElement
    {
        #region Events

        public event PressedHandler MaximizeToggled;

        #endregion

        #region Fields

        private readonly ISBMLog _logger;
        private readonly Transform _root;
        private readonly IFactory<T> _factory;
        private readonly List<T> _entries = new List<T>();

        #endregion

        #region Properties

        public int Count => _entries.Count;

        public T this[int index] => _entries[index];

        #endregion

        public MaximizableList(ISBMLog logger, Transform root, IFactory<T> factory)
        {
            _logger = logger;
            _root = root;
            _factory = factory;
        }

        #region List

        public T Spawn()
        {
            if (_factory == null)
            {
                _logger?.LogError("MaximizableList has no factory for " + typeof(T).Name);
                return null;
            }

            T entry = _factory.Spawn();

            if (entry != null)
            {
                entry.transform.SetParent(_root, false);
                entry.transform.SetAsLastSibling();
                entry.MaximizeToggled += OnMaximizeToggled;
                _entries.Add(entry);
            }

            return entry;
        }

        public void Despawn(T entry)
        {
            if (entry != null && _entries.Remove(entry))
            {
                entry.MaximizeToggled -= OnMaximizeToggled;
                entry.SetMaximized(false);
                _factory.Despawn(entry);
            }
        }

        public void Clear()
        {
            for (int i = _entries.Count - 1; i >= 0; i--)
            {
                Despawn(_entries[i]);
            }
        }

        /// <summary>
        /// Sorts the entries and puts them under the root in the same order.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            _entries.Sort(comparison);

            for (int i = 0; i < _entries.Count; i++)
            {
                _entries[i].transform.SetAsLastSibling();
            }
        }

        #endregion

        #region Event Handlers

        private void OnMaximizeToggled(IMaximizableListElement element)
        {
            bool maximize = !element.IsMaximized;

            for (int i = 0; i < _entries.Count; i++)
            {
                T entry = _entries[i];
                entry.SetMaximized(maximize && ReferenceEquals(entry, element));
            }

            MaximizeToggled?.Invoke(element);
        }

        #endregion
    }
}
