using SYBEVAN.DependencyInjection.Providers;
using UnityEngine;

namespace SYBEVAN.DependencyInjection.Containers {
  /// <summary>
  /// Fluent binder: Bind&lt;T&gt; on a binder chains to a derived contract, and the As methods
  /// register a provider with the container.
  /// </summary>
  public interface IBinder<Contractor> {
    /// <summary>
    /// Binds an instance of a class as single response. The provider for this instance would be a SingleProvider.
    /// </summary>
    /// <typeparam name="T">The instance type of T</typeparam>
    /// <param name="instance">The instance that will be returned</param>
    /// <returns>The Bind Condition for adding conditional responses</returns>
    IBindCondition<T> AsSingle<T>(T instance) where T : Contractor;

    /// <summary>
    ///  Binds creating an instance object of the method type. The provider for this method is a DefaultProvider.
    /// </summary>
    /// <typeparam name="T">The instance type of T</typeparam>
    /// <returns>The Bind Condition for adding conditional responses</returns>
    IBindCondition<T> AsSingle<T>() where T : Contractor;

    /// <summary>
    /// Binds a new instance of the contract type itself, as AsSingle&lt;Contractor&gt;() does.
    /// </summary>
    IBindCondition<Contractor> AsSingle();

    /// <summary>
    /// Binds to a Factory with the provided provider.
    /// </summary>
    /// <typeparam name="T">The Contract that is being bound.</typeparam>
    /// <param name="provider">The provider that provides a factory for bind</param>
    IBindCondition<T> ToFactory<T>(IProvider<T> provider) where T : class, Contractor;

    /// <summary>
    /// Binds an instance of a class as single prefab response. The provider of this instance will be a PrefabProvider. 
    /// </summary>
    /// <typeparam name="T">The instance of Type T</typeparam>
    /// <param name="prefab">The instance of the prefab to create with the container.</param>
    /// <returns>The Bind Condition for adding conditional responses</returns>
    IBindCondition<T> AsPrefab<T>(T prefab, bool dontDestroyOnLoad = false) where T : Component;

    /// <summary>
    /// Used to backup and save containers.
    /// </summary>
    void Bind<ToBind>(IContainer container);

    /// <summary>
    /// Binds an instance of a class as transiently. This instance type will create new objects everytime
    /// Spawn is called.The provider of this instance would be a TransientProvider.
    /// </summary>
    /// <typeparam name="T">The instance of type T to Bind</typeparam>
    /// <returns>The Bind Condition for adding conditional responses</returns>
    IBindCondition<T> AsTransient<T>() where T : class;

    /// <summary>
    /// Binds an instance of a class to another class type so that all traceable associations to T are bind.
    /// This is used when you need to have an abstract or interface binder configuration overriden by a new instance.
    /// </summary>
    /// <typeparam name="T">The type of the object instance</typeparam>
    /// <returns>The reference to the next incremental type</returns>
    IBinder<T> Bind<T>() where T : Contractor;
  }
}
