/*
 * Keeps one MonoFactory per integer key, so prefab variants that share a base type are pooled side
 * by side. Keys such as MonoDepotHelper.GenerateHash(5, 2) = 5 | 2 << 12 = 8197 combine an id with
 * a variant. AddFactory builds and initializes the factory for a key, and Spawn and Despawn reach
 * it by key. Clear empties every factory's pool, and Dispose also drops the dictionary.
 */
namespace SYBEVAN.DependencyInjection.Factories
{
	using System;
	using System.Collections.Generic;
	using Logging;
	using UnityEngine;

	/// <summary>
	/// This can be used to create a pool of monos spawns.
	/// The spawnables can be variants that use the same base class.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <typeparam name="F"></typeparam>
	public sealed class MonoDepot<T, F> : IDisposable, IMonoDepot<T, F>
		where T : SYBEVANBehaviour, IPoolable
		where F : MonoFactory<T>
	{
		public const int DefaultPoolSize = 20;

		private Dictionary<int, F> _depot;
		private ISBMLog _logger;
		private int _initialSize;

		[Inject]
		public ISBMLog Logger
		{
			get { return _logger; }
			set { _logger = value; }
		}

		public Dictionary<int, F> Depot
		{
			get { return _depot; }
		}

		public MonoDepot(int initialSize = DefaultPoolSize)
		{
			_depot = new Dictionary<int, F>();
			_initialSize = initialSize;
		}
		public void Dispose()
		{
			Clear();
			_depot = null;
		}

		public void AddFactory(int hash, T prefab)
		{
			AddFactory(hash, prefab, _initialSize);
		}
		public void AddFactory(int hash, T prefab, int initialSize)
		{
			if (_depot != null && !_depot.ContainsKey(hash))
			{
				F factory = null;

				if (prefab != null)
				{
					// Activator looks for a constructor of F taking the prefab and the size, so F
					// needs one; the first factory added for a key wins and later ones are
					// ignored.
					factory = (F)Activator.CreateInstance(typeof(F), prefab, initialSize);

					if (factory != null)
					{
						factory.Initialize();
					}
				}

				// With a null prefab the key is still stored with a null factory, so Contains
				// returns true while Spawn returns null.
				_depot.Add(hash, factory);
			}
		}

		public bool Contains(int hash)
		{
			return _depot.TryGetValue(hash, out F monoFactory);
		}

		public T Spawn(int hash)
		{
			T instance = null;

			if (_depot.TryGetValue(hash, out F monoFactory))
			{
				if (monoFactory != null)
				{
					instance = monoFactory.Spawn();
				}
			}
			else
			{
				// Logging a missing key needs the Logger to have been injected.
				_logger.LogError("This should never happen when spawning! Hash: {0}", hash);
			}

			return instance;
		}

		public void Despawn(int hash, T instance)
		{
			if (_depot.TryGetValue(hash, out F monoFactory))
			{
				if (monoFactory != null)
				{
					monoFactory.Despawn(instance);
				}
			}
			else
			{
				_logger.LogError("Unable to despawn due to cache miss! Hash: {0}", hash);
			}
		}

		public void Clear()
		{
			if (_depot != null && _depot.Count > 0)
			{
				foreach (KeyValuePair<int, F> monoFactory in _depot)
				{
					if (monoFactory.Value != null)
					{
						monoFactory.Value.Clear();
					}
				}

				_depot.Clear();
			}
		}

		public bool CanSpawn(int hash)
		{
			var canSpawn = false;

			if (_depot.TryGetValue(hash, out F monoFactory))
			{
				canSpawn = monoFactory != null && monoFactory.Available > 0;
			}

			return canSpawn;
		}
	}
}
