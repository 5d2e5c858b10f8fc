using System;
using SYBEVAN.DependencyInjection.Providers;
using UnityEngine;

namespace SYBEVAN.DependencyInjection.Containers {
  public class ContainerBinder<Contractor> : IBinder<Contractor> {
    IContainer _container;
    Type _interfaceType;
    IBinder<Contractor> _parentBinder;

    /// <summary>
    /// Binds an single instance to a contract
    /// </summary>
    /// <typeparam name="T">The contact to bind</typeparam>
    /// <param name="instance">The instance</param>
    /// <returns>The Bind Condition for adding conditional responses e.g. non lazy</returns>
    public IBindCondition<T> AsSingle<T>(T instance) where T : Contractor {
      if (instance == null) {
        throw new NullReferenceException($"Instance cannot be null! Type: {typeof(T)}");
      }

      //Binds all parents.
      if (_parentBinder != null) {
        // Passing this up the chain makes an instance bound through Bind<A>().Bind<B>() register
        // under both A and B.
        _parentBinder.AsSingle(instance);
      }

      return _container.Register<T, SingleProvider<T>>(_interfaceType, new SingleProvider<T>(instance));
    }

    /// <summary>
    /// Binds an single instance to a contract with a new instance.
    /// </summary>
    /// <typeparam name="T">The contact to bind</typeparam>
    /// <returns>The Bind Condition for adding conditional responses e.g. non lazy</returns>
    public IBindCondition<T> AsSingle<T>() where T : Contractor {
      DefaultProvider<T> provider = new DefaultProvider<T>();
      //Binds all parents.
      if (_parentBinder != null) {
        // Each binder in the chain registers the same DefaultProvider, so the parent contract and
        // the derived contract share one instance.
        RegisterWithParents(provider);
      }

      return _container.Register<T, DefaultProvider<T>>(_interfaceType, provider);
    }

    private void RegisterWithParents<T>(DefaultProvider<T> provider) where T : Contractor {
      if (_parentBinder is ContainerBinder<Contractor> parent) {
        parent.RegisterWithParents(provider);
        parent._container.Register<T, DefaultProvider<T>>(parent._interfaceType, provider);
      } else if (_parentBinder != null) {
        _parentBinder.AsSingle<T>();
      }
    }

    /// <summary>
    /// Binds a new instance of the contract type itself.
    /// </summary>
    public IBindCondition<Contractor> AsSingle() {
      return AsSingle<Contractor>();
    }

    public IBindCondition<T> ToFactory<T>(IProvider<T> provider) where T : class, Contractor {
      return _container.Register<T, IProvider<T>>(_interfaceType, provider);
    }

    public void Bind<ToBind>(IContainer container) {
      _interfaceType = typeof(ToBind);
      _container = container;
    }

    /// <summary>
    /// Binds a contract to a new instance each time it is requested.
    /// </summary>
    /// <typeparam name="T">The contact to bind</typeparam>
    /// <returns>The Bind Condition for adding conditional responses e.g. non lazy</returns>
    public IBindCondition<T> AsTransient<T>() where T : class {
      return _container.Register<T, TransientProvider<T>>(_interfaceType, new TransientProvider<T>());
    }

    /// <summary>
    /// Binds an single instance to a contract with a new instance of a prefab element.
    /// </summary>
    /// <typeparam name="T">The contact to bind, Must inherit from Component</typeparam>
    /// <returns>The Bind Condition for adding conditional responses e.g. non lazy</returns>
    public IBindCondition<T> AsPrefab<T>(T prefab, bool dontDestroyOnLoad = false) where T : Component {
      if (prefab != null) {
        return _container.Register<T, PrefabProvider<T>>(_interfaceType, new PrefabProvider<T>(prefab, dontDestroyOnLoad));
      } else {
        throw new NullReferenceException($"Invalid prefab reference! Type: {_interfaceType}");
      }
    }

    public IBinder<T> Bind<T>() where T : Contractor {
      // The new binder gets a parent bound to this binder's contract, so its AsSingle calls
      // also register this contract.
      ContainerBinder<T> newContainer = new ContainerBinder<T>();
      newContainer.Bind<T>(_container);
      newContainer._parentBinder = ParentFor<T>();
      return newContainer;
    }

    private ContainerBinder<T> ParentFor<T>() where T : Contractor {
      ContainerBinder<T> parent = new ContainerBinder<T>();
      parent._container = _container;
      parent._interfaceType = _interfaceType;
      if (_parentBinder is ContainerBinder<Contractor> grandParent) {
        parent._parentBinder = grandParent.ParentFor<T>();
      }
      return parent;
    }
  }
}
