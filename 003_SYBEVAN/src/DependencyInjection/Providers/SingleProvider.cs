using SYBEVAN.DependencyInjection.Installers;
using System;

namespace SYBEVAN.DependencyInjection.Providers
{
	/// <summary>
	/// Create always returns the instance given to the constructor, null included. Contract is the
	/// declared T, not its runtime type.
	/// </summary>
	public sealed class SingleProvider<T> : IProvider<T>
	{
		private T _instance;
		private Type _contractType;

		/// <summary>
		/// <inheritdoc cref="IProvider.Contract"/>
		/// </summary>
		public Type Contract { get { return _contractType; } }

		/// <summary>
		/// <inheritdoc cref="IProvider.Type"/>
		/// </summary>
		public ProviderType Type { get { return ProviderType.AsSingle; } }

		/// <summary>
		/// <inheritdoc cref="IProvider.HasInstance"/>
		/// </summary>
		public bool HasInstance { get { return true; } }

		public SingleProvider(T instance)
		{
			_instance = instance;

			_contractType = typeof(T);
		}

		/// <summary>
		/// <inheritdoc cref="IProvider.Create"/>
		/// </summary>
		public object Create()
		{
			return _instance;
		}
	}
}
