/*
 * Provider whose Create clones a prefab component with Unity's Instantiate and can mark the clone
 * to survive scene loads. The constructor fixes the contract to typeof(T) and the provider type to
 * AsSingle.
 */
using SYBEVAN.DependencyInjection.Installers;
using System;
using UnityEngine;

namespace SYBEVAN.DependencyInjection.Providers
{
	public sealed class PrefabProvider<T> : IProvider<T> where T : Component
	{
		private Type _contractType;
		private T _prefab;

		private ProviderType _type;

		private bool _dontDestroyOnLoad;

		/// <summary>
		/// <inheritdoc cref="IProvider.Contract"/>
		/// </summary>
		public Type Contract { get { return _contractType; } }

		/// <summary>
		/// <inheritdoc cref="IProvider.Type"/>
		/// </summary>
		public ProviderType Type { get { return _type; } }

		/// <summary>
		/// <inheritdoc cref="IProvider.HasInstance"/>
		/// </summary>
		public bool HasInstance { get { return true; } }

		public PrefabProvider(T prefab, bool dontDestroyOnLoad)
		{
			_contractType = typeof(T);

			_prefab = prefab;

			_type = ProviderType.AsSingle;

			_dontDestroyOnLoad = dontDestroyOnLoad;
		}

		/// <summary>
		/// <inheritdoc cref="IProvider.Create"/>
		/// </summary>
		public object Create()
		{
			object component = null;

			// This uses Unity's overloaded equality, so a destroyed prefab counts as null and
			// Create returns null.
			if (_prefab != null)
			{
				component = MonoBehaviour.Instantiate(_prefab);

				if (component != null && _dontDestroyOnLoad)
				{
					// Instantiate's result is held as object, so it is cast back to T for
					// DontDestroyOnLoad.
					MonoBehaviour.DontDestroyOnLoad(component as T);
				}
			}

			return component;
		}
		
	}
}
