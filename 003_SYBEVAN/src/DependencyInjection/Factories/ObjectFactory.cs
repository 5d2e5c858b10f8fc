/*
 * Pools plain objects that the given container builds, and reuses those whose IPoolable state is
 * inactive. Initialize builds PoolSize objects and releases each one. Spawn hands out the first
 * inactive object, or builds and adds a new one. Despawn and CleanUpUsedElements only release
 * objects back into the pool. Clear just forgets the pooled objects without destroying them, and
 * Dispose also drops the container.
 */
namespace SYBEVAN.DependencyInjection.Factories
{
	using System;
	using Containers;
	using Logging;
	using System.Collections.Generic;

	/// <summary>
	/// Used to build pools of plain objects that are built by a container.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class ObjectFactory<T> : IFactory<T> , IInitialize, IDisposable where T : class, IPoolable
	{
		public const int DefaultPoolSize = 10;

		private List<T> _objects;
		private IContainer _container;
		private int _poolSize;
		private ISBMLog _logger;

		[Inject]
		public ISBMLog Logger
		{
			get { return _logger; }
			set { _logger = value; }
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

		public int PoolSize
		{
			get { return _poolSize; }
		}

		public ObjectFactory(IContainer container, int initialSize = DefaultPoolSize)
		{
			_objects = new List<T>(initialSize);
			// The pool size is fixed here from initialSize before anything is built, and the same
			// value sets the list's starting capacity.
			_poolSize = initialSize;
			_container = container;
		}

		public void Initialize()
		{
			// Without a container nothing is built, though PoolSize still reports the requested
			// size.
			if (_container != null)
			{
				for (int i = 0; i < PoolSize; i++)
				{
					T element = _container.Build<T>();
					element.Release();
					_objects.Add(element);
				}
			}
		}

		public void Dispose()
		{
			Clear();
			_objects = null;
			_container = null;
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

			if (spawnedObject == null && _container != null && _objects != null)
			{
				// This runs only when no inactive element exists and both the container and the
				// list are present. Example: with a pool of 2 and both in use, a third Spawn
				// raises the pool size to 3, then builds, activates and adds a new object.
				_poolSize++;
				spawnedObject = _container.Build<T>();
				spawnedObject.Create();
				_objects.Add(spawnedObject);
			}

			return spawnedObject;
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

		public void Clear()
		{
			if (_objects != null)
			{
				if (_objects.Count > 0)
				{
					// The pool size is left unchanged by clearing.
					_objects.Clear();
				}
			}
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
