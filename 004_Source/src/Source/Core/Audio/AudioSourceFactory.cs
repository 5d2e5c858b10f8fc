/*
 * Pools audio source instances under one parent object that persists across scene loads.
 * Initialize creates the parent and pre-instantiates _initialSize instances. Spawn re-parents any
 * instance that lacks a parent, and Dispose destroys the parent after the base cleanup.
 */
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Core.Audio
{
	internal class AudioSourceFactory : MonoFactory<PoolableAudioSource>
	{
		private Transform _parent;

		public AudioSourceFactory(PoolableAudioSource prefab, int initialSize = 10)
			: base(prefab, initialSize)
		{
		}

		#region IFACTORYIMPLEMENTATION

		public override void Initialize()
		{
			GameObject parentGameObject = new GameObject("AudioSources");
			UnityEngine.Object.DontDestroyOnLoad(parentGameObject);
			_parent = parentGameObject.GetComponent<Transform>();
			// Presizes the parent's hierarchy to the initial pool size.
			_parent.hierarchyCapacity = _initialSize;
			// ReferenceEquals skips Unity's overloaded null check, so only a truly null reference
			// skips pre-filling.
			if (!ReferenceEquals(_prefab, null) && _objects != null)
			{
				for (int i = 0; i < _initialSize; i++)
				{
					PoolableAudioSource instance = UnityEngine.Object.Instantiate(_prefab, _parent);
					instance.Release();
					_objects.Add(instance);
				}
			}

			// Set even when pre-filling was skipped.
			_poolSize = _initialSize;
		}

		public override PoolableAudioSource Spawn()
		{
			PoolableAudioSource spawn = base.Spawn();

			//Need to check in case the instance was spawned/despawned prior to BaseMonoFactory.Initialize, which only happens in playmode
			if (spawn.Transform.parent == null)
			{
				spawn.Transform.SetParent(_parent);
			}

			return spawn;
		}

		public override void Dispose()
		{
			base.Dispose();

			if (_parent != null)
			{
				UnityEngine.Object.Destroy(_parent.gameObject);
			}
		}

		#endregion //IFACTORYIMPLEMENTATION
	}
}
