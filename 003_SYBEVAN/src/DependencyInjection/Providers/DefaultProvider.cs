using SYBEVAN.DependencyInjection.Installers;
using System;

namespace SYBEVAN.DependencyInjection.Providers
{
	/// <summary>
	/// Create builds a new object on every call, so no instance is kept. Activator needs a public
	/// parameterless constructor on T, otherwise it throws MissingMethodException.
	/// </summary>
	public sealed class DefaultProvider<T> : IProvider<T>
	{
		/// <summary>
		/// <inheritdoc cref="IProvider.Contract"/>
		/// </summary>
		private Type _contractType;

		/// <summary>
		/// <inheritdoc cref="IProvider.Type"/>
		/// </summary>
		public Type Contract { get { return _contractType; } }

		/// <summary>
		/// <inheritdoc cref="IProvider.Type"/>
		/// </summary>
		public ProviderType Type { get { return ProviderType.AsSingle; } }

		/// <summary>
		/// <inheritdoc cref="IProvider.HasInstance"/>
		/// </summary>
		public bool HasInstance {  get { return false; } }

		public DefaultProvider()
		{
			_contractType = typeof(T);
		}

		/// <summary>
		/// <inheritdoc cref="IProvider.Create()"/>
		/// </summary>
		public object Create()
		{
			return Activator.CreateInstance(_contractType);
		}
	}
}
