/*
 * Holds the binding setup for contract type T: the owning container, the provider that makes
 * instances, and an optional list of arguments. WithArguments stores the arguments, and
 * GetArgument hands them out in order through a cursor. NonLazy registers this condition with the
 * container for eager creation, and after Dispose clears the container it does nothing.
 */
namespace SYBEVAN.DependencyInjection.Containers
{
	using Providers;
	using Exceptions;
	using System;

	/// <summary>
	/// This custom object is used when setting up bindings throughout the DI process.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public sealed class BindCondition<T> : IInternalBindCondition<T>, IBindCondition<T>, IBindCondition, IInternalBindCondition, IBindConditionProperties, IDisposable
	{
		private object[] _parameters;
		private IContainer _container;
		private Type _contractType;
		private IProvider _provider;
		private int _lastParameterUsed;

		public IProvider Provider
		{
			get { return _provider; }
		}

		public BindCondition(IContainer container, IProvider provider)
		{
			_parameters = null;
			_container = container;
			_contractType = typeof(T);
			_provider = provider;
			_lastParameterUsed = 0;
		}

		public void Dispose()
		{
			_container = null;
			_parameters = null;
		}

		public IBindCondition NonLazy()
		{
			if (_container != null)
			{
				_container.AddNonLazyObject(this);
			}

			return this;
		}
		public IBindCondition WithArguments(params object[] args)
		{
			_parameters = args;
			return this;
		}

		/// <summary>
		/// Each call takes the next argument and checks it against the requested type. Example:
		/// after WithArguments(5, "a"), GetArgument(typeof(int)) returns 5,
		/// GetArgument(typeof(string)) returns "a", and a third call returns null because the
		/// cursor has reached the end. A null argument skips the type check. The Index in the error
		/// is the cursor after the increment, so a mismatch on the first argument reports 1.
		/// </summary>
		public object GetArgument(Type type)
		{
			object arg = null;

			if (_parameters != null && _parameters.Length > 0 && _lastParameterUsed < _parameters.Length)
			{
				arg = _parameters[_lastParameterUsed++];
				if (arg != null && !type.IsAssignableFrom(arg.GetType()))
				{
					throw new TypeMismatchException(string.Format("Type: {0} cannot be assigned for argument: {1} Index: {2}", type, arg, _lastParameterUsed));
				}
			}

			return arg;
		}

		/// <summary>
		/// Not supported; always throws.
		/// </summary>
		/// <typeparam name="TBase"></typeparam>
		/// <typeparam name="TProvider"></typeparam>
		/// <returns></returns>
		public IBindCondition BindBase<TBase, TProvider>() where TProvider : TBase
		{
			throw new Exception("This doesn't work :(");
		}
	}
}
