/*
 * Builds and fills object pools of projectiles for one prefab each. Initialize makes a hidden
 * template copy, lets it claim a sorting order from a map and counter shared by every factory,
 * then clones the pool from that template.
 */
using SYBEVAN.DependencyInjection.Factories;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Objects.Projectiles
{
    /// <summary>
    /// Matches keys with string ==, an ordinal comparison, and hashes them with the string's own
    /// hash.
    /// </summary>
    public sealed class RendererComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return x == y;
        }

        public int GetHashCode(string obj)
        {
            return obj.GetHashCode();
        }
    }

    public sealed class ProjectileFactory : MonoFactory<ProjectileFacade>
    {
        #region Fields
        /// <summary>
        /// Far-off point where pooled copies are created, out of the play area until spawned.
        /// </summary>
        private static readonly Vector3 SpawnPosition = Vector3.one * 999f;
        /// <summary>
        /// Static, so the sorting map and the order counter are shared by all projectile factories.
        /// </summary>
        private static Dictionary<string, int> _sortingMap = new Dictionary<string, int>(new RendererComparer());
        private static int _orderInLayer = -100;
        #endregion

        #region Ctor
        /// <summary>
        /// Ctor for the projectile factory.
        /// </summary>
        public ProjectileFactory(ProjectileFacade prefab, int initialSize = 10) 
            : base(prefab, initialSize) { }
        #endregion

        #region MonoFactory Impl
        /// <summary>
        /// Initializes the factory
        /// </summary>
        public override void Initialize()
        {
            if (_prefab != null && _objects != null)
            {
                ProjectileFacade first = Object.Instantiate(_prefab,
                SpawnPosition, Quaternion.identity);

                // Sorting is applied to the template only; each pooled copy is cloned from it and
                // carries the same sorting values.
                first.UpdateSortingOrder(_sortingMap, ref _orderInLayer);

                for (int i = 0; i < _initialSize; i++)
                {
                    // Each copy is released and deactivated before being pooled, so it starts
                    // idle.
                    ProjectileFacade obj = Object.Instantiate(first,
                    SpawnPosition, Quaternion.identity);

                    obj.Release();
                    obj.gameObject.SetActive(false);
                    _objects.Add(obj);
                }
                // The template is only hidden and never added to the pool.
                first.gameObject.SetActive(false);
                // Moves the shared counter on by one after this factory, so the next factory's
                // projectiles take the next order value, e.g. -100 then -99 if UpdateSortingOrder
                // left it unchanged.
                ++_orderInLayer;
            }
            else
            {
                Debug.LogError("Unable to create pool because the prefab is null!");
            }

            // Pool size is set to the requested size on both branches, including when no prefab
            // exists.
            _poolSize = _initialSize;
        }
        #endregion
    }
}
