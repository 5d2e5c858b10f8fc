using System;
using SYBEVAN.DependencyInjection.Providers;

namespace SYBEVAN.DependencyInjection.Containers {
  /// <summary>
  /// A container resolves contracts and owns what it creates. Dispose clears its state, so it must
  /// not be used afterward.
  /// </summary>
  public interface IContainer : IDisposable {
    /// <summary>
    /// Binds a class as Transient, Single, or Prefab.
    /// </summary>
    /// <returns>IBinder</returns>
    IBinder<TContractor> Bind<TContractor>();

    /// <summary>
    /// This method will bind an instance of itself, then the method binder can be used to hook whatever you need.
    /// </summary>
    IBindCondition<TContractor> BindSelf<TContractor>() where TContractor : class, new();

    /// <summary>
    /// Fetches an object with its components injected approrpriately.
    /// </summary>
    /// <typeparam name="TContractor">The instance type of TContractor</typeparam>
    TContractor Build<TContractor>() where TContractor : class;

    /// <summary>
    /// Releases the Injectable from the container, clearing its providers for the object.
    /// </summary>
    /// <typeparam name="TContractor">The instance type of TContractor</typeparam>
    void Release<TContractor>() where TContractor : class;

    /// <summary>
    /// This Injects any additional injectable classes defined for injection.
    /// </summary>
    TContractor Inject<TContractor>(TContractor instance) where TContractor : class;

    /// <summary>
    /// This replaces any earlier parent. Lookups consult the parent after the cross link and before
    /// local providers.
    /// </summary>
    void Parent(IContainer container);

    /// <summary>
    /// Fills DelayInject properties. Missing ones are left unset instead of throwing.
    /// </summary>
    TContractor DelayInject<TContractor>(TContractor instance) where TContractor : class;

    /// <summary>
    /// The DelayInject by instance instances only one loop in a contract.
    /// This method delay injects from both Lazy and Non-Lazy instances, which is often times what we
    /// will want normally.
    /// 
    /// Use this method when you want to make sure that all properties are injected to be be utilized 
    /// in the DelayedInitialize function.
    /// </summary>
    void DelayInject<TContractor, FInjectable>() where TContractor : class where FInjectable : class;

    /// <summary>
    /// This calls LateInitialize on cached single instances only.
    /// </summary>
    void LateInitialize();

    /// <summary>
    /// Gets an instance based on the type.
    /// </summary>
    /// <param name="contract">The type of the object</param>
    /// <returns>An instance or null if not provided in the Dependency Injection Container.</returns>
    object Get(Type contract);

    /// <summary>
    /// Gets an instance based on the type.
    /// </summary>
    /// <typeparam name="TContract">The type of the object</typeparam>
    /// <returns>An instance or null if not provided in the Dependency Injection Container.</returns>
    TContract Get<TContract>();

    /// <summary>
    /// Register a provider.
    /// </summary>
    /// <typeparam name="T">Type of Instance</typeparam>
    /// <typeparam name="K">Type of Provider</typeparam>
    /// <param name="type">Type of Instance</param>
    /// <param name="provider">The Provider types</param>
    IBindCondition<T> Register<T, K>(Type type, K provider) where K : IProvider<T>;

    /// <summary>
    /// Disposes all tickers created by the container.
    /// </summary>
    void DisposeTickers();

    /// <summary>
    /// Adding instances for non-lazy creations
    /// </summary>
    /// <param name="bindCondition">The bind condition holding the provider</param>
    void AddNonLazyObject(IInternalBindCondition bindCondition);

    /// <summary>
    /// Creates all non lazy object declared to this container.
    /// </summary>
    void CreateNoNLazyObjects();

    /// <summary>
    /// This container method lets this container cross examine another container.
    /// </summary>
    /// <param name="container">The container to link</param>
    void CreateCrossLink(IContainer container);
  }
}
