using SYBEVAN.DependencyInjection.Installers;
using System;

namespace SYBEVAN.DependencyInjection.Providers
{
	/// <summary>
	/// Create returns a new T each call. T must have a public parameterless constructor, or
	/// Activator throws MissingMethodException.
	/// </summary>
	public sealed class TransientProvider<T> : IProvider<T> where T : class
	{
		/// <summary>
		/// <inheritdoc cref="IProvider.Contract"/>
		/// </summary>
		private Type _contractType;

		/// <summary>
		/// <inheritdoc cref="IProvider.Contract"/>
		/// </summary>
		public Type Contract { get { return _contractType; } }

		/// <summary>
		/// <inheritdoc cref="IProvider.Type"/>
		/// </summary>
		public ProviderType Type { get { return ProviderType.Transient; } }

		/// <summary>
		/// <inheritdoc cref="IProvider.HasInstance"/>
		/// </summary>
		public bool HasInstance { get { return false; } }

		public TransientProvider()
		{
			_contractType = typeof(T);
		}

		/// <summary>
		/// <inheritdoc cref="IProvider.Create"/>
		/// </summary>
		public object Create()
		{
			return Activator.CreateInstance<T>();
		}
	}
}
