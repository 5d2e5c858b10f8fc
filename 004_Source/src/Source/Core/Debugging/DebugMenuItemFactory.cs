/*
 * Builds the whole pool of debug menu items up front. Initialize instantiates _poolSize copies of
 * the prefab and marks each one to survive scene loads. Each copy is then added to the pool list
 * and released at once.
 */
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Core.Debugging
{
    public sealed class DebugMenuItemFactory : MonoFactory<DebugMenuItem>
    {
        public DebugMenuItemFactory(DebugMenuItem prefab, int initialSize = 10)
            : base(prefab, initialSize)
        {
            // is empty by design
        }

        public override void Initialize()
        {
            // Nothing is created when the prefab or the pool list is missing, and a pool size of
            // zero also creates nothing.
            if (_prefab != null && _objects != null)
            {
                //setup the initial pool of objects
                for (int i = 0; i < _poolSize; ++i)
                {
                    DebugMenuItem obj = Object.Instantiate(_prefab);

                    if (obj != null)
                    {
                        //indestructable
                        Object.DontDestroyOnLoad(obj);

                        _objects.Add(obj);

                        obj.Release();
                    }
                }
            }
        }
    }
}
