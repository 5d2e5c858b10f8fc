/*
 * Pools copies of a MonoBehaviour prefab that switch themselves on and off through IPoolable.
 * Initialize fills the pool with inactive clones, and Spawn reactivates the first inactive one or
 * instantiates a new clone when none is free, so the pool only grows. Despawn and
 * CleanUpUsedElements only release objects, which stay in the list. Clear destroys the pooled
 * GameObjects, and Dispose also drops the prefab and the list.
 */
namespace SYBEVAN.DependencyInjection.Factories
{
	using System;
	using System.Collections.Generic;
	using Logging;
	using UnityEngine;

	/// <summary>
	/// Used to build pools of MonoBehavours.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class MonoFactory<T> : IFactory<T>, IInitialize, IDisposable where T : MonoBehaviour, IPoolable
	{
		public const int DefaultPoolSize = 10;
		protected int _poolSize;
		protected List<T> _objects;
		protected T _prefab;
		protected int _initialSize;

		private ISBMLog _logger;

		[Inject]
		public ISBMLog Logger
		{
			get { return _logger; }
			set { _logger = value; }
		}

		public int PoolSize
		{
			get { return _poolSize; }
		}

		public List<T> Objects
		{
			get { return _objects; }
		}

		public int Available
		{
			get
			{
				if (_objects == null)
				{
					return 0;
				}

				return _objects.Count;
			}
		}

		/// <summary>
		/// The parameterless form leaves the prefab null, so Initialize creates no clones.
		/// </summary>
		public MonoFactory() : this(default(T), DefaultPoolSize)
		{
			// Default.
		}
		public MonoFactory(T prefab, int initialSize = DefaultPoolSize)
		{
			_objects = new List<T>();
			_initialSize = initialSize;
			_prefab = prefab;
			_poolSize = 0;
		}

		public virtual void Initialize()
		{
			// ReferenceEquals tests the C# reference itself rather than Unity's overloaded
			// equality, so a prefab whose engine object was destroyed still counts as present.
			if (!ReferenceEquals(_prefab, null) && _objects != null)
			{
				for (int i = 0; i < _initialSize; i++)
				{
					T element = GameObject.Instantiate(_prefab);
					element.Release();
					_objects.Add(element);
				}
			}

			// The pool size is set to the requested size even when no clones were made.
			_poolSize = _initialSize;
		}

		public virtual void Dispose()
		{
			Clear();
			_prefab = null;
			_objects = null;
		}

		public void Despawn(T spawnedObject)
		{
			if (spawnedObject != null)
			{
				spawnedObject.Release();
			}
		}
		public virtual T Spawn()
		{
			T spawnedObject = null;

			int count = _objects.Count;
			for (int i = 0; i < count; i++)
			{
				T obj = _objects[i];

				if (obj != null && !obj.Active)
				{
					obj.Create();
					spawnedObject = obj;
					break;
				}
			}

			// Example: with an initial size of 2 and both clones active, the next Spawn
			// instantiates a third clone, adds it as active and raises the pool size to 3.
			if (_objects != null && spawnedObject == null)
			{
				spawnedObject = GameObject.Instantiate(_prefab);
				spawnedObject.Create();
				_objects.Add(spawnedObject);
				_poolSize++;
			}

			return spawnedObject;
		}

		public void Clear()
		{
			if (_objects != null)
			{
				int size = _objects.Count;
				if (size > 0)
				{
					for (int i = size - 1; i >= 0; i--)
					{
						T element = _objects[i];
						if (element != null)
						{
							GameObject.Destroy(element.gameObject);
						}
					}
				}

				_objects.Clear();
			}
		}

		public void PrintPoolDetails()
		{
			if (_logger != null && _objects != null)
			{
				_logger.Log("Spawn Type: {0} PoolSize: {1} Total: {2}", typeof(T), _poolSize, _objects.Count);

				string details = string.Empty;

				for (int i = 0; i < _objects.Count; i++)
				{
					T element = _objects[i];
					if (element != null)
					{
						// Writes 1 for an active element and 0 for an inactive one, for example "1
						// 0 0" when only the first of three is in use; null elements are skipped.
						details += element.Active ? "1 " : "0 ";
					}
				}
				_logger.Log(details.Trim());
			}
		}

		public int GetTotalActive()
		{
			int active = 0;

			int size = _objects.Count;
			for (int i = 0; i < size; i++)
			{
				T element = _objects[i];

				if (element != null && element.Active)
				{
					active++;
				}
			}

			return active;
		}

		public void CleanUpUsedElements()
		{
			int size = _objects.Count;

			for (int i = 0; i < size; i++)
			{
				T element = _objects[i];

				if (element != null && element.Active)
				{
					element.Release();
				}
			}
		}
	}
}
