using System;
using System.Collections.Generic;
using System.Reflection;
using SYBEVAN.DependencyInjection.Exceptions;
using SYBEVAN.DependencyInjection.Providers;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;

namespace SYBEVAN.DependencyInjection.Containers {
  /// <summary>
  /// Resolves contracts by checking the cross-linked container first, then the parent, then its own
  /// providers. Singles are cached per contract type, and objects it builds are tracked for ticking
  /// and disposal.
  /// </summary>
  public class Container : IContainer {
    /// <summary>
    /// The Framework Ticker.
    /// </summary>
    public static Ticker Ticker;

    /// <summary>
    /// This is the static SYBEVANLog.
    /// </summary>
    public static ISBMLog Logger;

    /// <summary>
    /// The default capacity for the containers. Used for initial size.
    /// </summary>
    const int DefaultCapacity = 1000;

    private IContainer _parentContainer;

    /// <summary>
    /// This is the container for all Dependency Injection providers
    /// </summary>
    private Dictionary<Type, IProvider> _providers;

    /// <summary>
    /// This container holds all concrete instances for Dependency Injection
    /// </summary>
    private Dictionary<Type, object> _instances;

    /// <summary>
    /// A cache list for properties that need to be injected
    /// </summary>
    private Dictionary<Type, MemberInfo[]> _injectProperties;

    /// <summary>
    /// A cache list for late properties that need to be injected
    /// </summary>
    private Dictionary<Type, MemberInfo[]> _lateInjectProperties;

    private Dictionary<Type, ConstructorInfo[]> _cachedConstructors;


    /// <summary>
    /// A container for Bind Conditions
    /// </summary>
    private Dictionary<Type, IInternalBindCondition> _conditionals;

    /// <summary>
    /// A cached instance. Used for constructor injections to prevent going one against the other.
    /// </summary>
    private object _injectedInstance;

    /// <summary>
    /// Keeps track of Non-lazy instances to be created
    /// </summary>
    private List<IProvider> _nonLazyCreation;

    /// <summary>
    /// Keeps track of a container that should be allowed to access links here.
    /// </summary>
    private IContainer _crossLinkedContainer;

    /// <summary>
    /// Cached container for clean up
    /// </summary>
    private List<IBaseTicker> _tickersCreated;

    /// <summary>
    /// A list of disposables. used for cleanup of garbage.
    /// </summary>
    private List<IDisposable> _disposables;

    /// <summary>
    /// Container construction
    /// </summary>
    /// <param name="parentContainer">The optional parent container</param>
    public Container(IContainer parentContainer = null) {
      _parentContainer = parentContainer;
      _providers = new Dictionary<Type, IProvider>(DefaultCapacity);
      _instances = new Dictionary<Type, object>(DefaultCapacity);
      _injectProperties = new Dictionary<Type, MemberInfo[]>(DefaultCapacity);
      _lateInjectProperties = new Dictionary<Type, MemberInfo[]>(DefaultCapacity);
      _conditionals = new Dictionary<Type, IInternalBindCondition>(DefaultCapacity);
      _cachedConstructors = new Dictionary<Type, ConstructorInfo[]>(DefaultCapacity);
      _nonLazyCreation = new List<IProvider>(DefaultCapacity);
      _tickersCreated = new List<IBaseTicker>(DefaultCapacity);
      _disposables = new List<IDisposable>(DefaultCapacity);
      // The ticker is static and shared by every container. Only the first container created while
      // it is null builds it and binds ITicker, so later containers reach ITicker only through a
      // parent or a link.
      if (Ticker == null) {
        Ticker = new Ticker();
        Bind<ITicker>().AsSingle(Ticker);
      }
    }

    #region IDisposable Support
    /// <summary>
    /// Order matters here. Tickers are removed from the shared ticker, then cached singles get
    /// EarlyDispose, and only after that are tracked IDisposables disposed. The static Ticker
    /// itself is left running.
    /// </summary>
    public void Dispose() {
      //Disposes the providers first
      if (_providers != null && _providers.Count > 0) {
        _providers.Clear();
      }

      //Clears all tickers created
      if (_tickersCreated != null && _tickersCreated.Count > 0) {
        if (Ticker != null) {
          for (int i = 0; i < _tickersCreated.Count; i++) {
            Ticker.Remove(_tickersCreated[i]);
          }
        }

        _tickersCreated.Clear();
      }

      //Clears all properties that need to be injected
      if (_injectProperties != null && _injectProperties.Count > 0) {
        _injectProperties.Clear();
      }

      //Clears all properties that need to be injected
      if (_lateInjectProperties != null && _lateInjectProperties.Count > 0) {
        _lateInjectProperties.Clear();
      }

      //Disposes all instances that are of early disposable
      if (_instances != null && _instances.Count > 0) {
        // Only cached singles receive EarlyDispose. Transient instances are reached only through
        // the disposables list.
        foreach (KeyValuePair<Type, object> value in _instances) {
          if (value.Value is IEarlyDisposable disposable) {
            disposable.EarlyDispose();
          }
        }

        _instances.Clear();
      }

      //Clears all disposables
      if (_disposables != null && _disposables.Count > 0) {
        for (int i = 0; i < _disposables.Count; i++) {
          IDisposable disposable = _disposables[i];
          if (disposable != null) {
            disposable.Dispose();
          }
        }

        _disposables.Clear();
      }

      //Clears all bind conditions
      if (_conditionals != null && _conditionals.Count > 0) {
        _conditionals.Clear();
      }

      //Clear out the constructor caches
      if (_cachedConstructors != null && _cachedConstructors.Count > 0) {
        _cachedConstructors.Clear();
      }

      //Clear out the non lazy cache holder
      if (_nonLazyCreation != null && _nonLazyCreation.Count > 0) {
        _nonLazyCreation.Clear();
      }

      // Every collection except _injectProperties is nulled. The null guards elsewhere let a
      // disposed container return null from Get instead of throwing.
      _parentContainer = null;
      _providers = null;
      _instances = null;
      _lateInjectProperties = null;
      _conditionals = null;
      _cachedConstructors = null;
      _nonLazyCreation = null;
      _tickersCreated = null;
      _disposables = null;
    }
    #endregion IDisposable Support

    /// <summary>
    /// Allows access to disposal of tickers.
    /// </summary>
    public void DisposeTickers() {
      // This disposes the static ticker shared by all containers, not just this container's
      // tickers. The next container constructed will create a new one.
      if (Ticker != null) {
        Ticker.Dispose();
      }

      Ticker = null;
    }

    /// <summary>
    /// This sets a Container as a Parent to this container
    /// </summary>
    /// <param name="container">The Container that will be the parent</param>
    public void Parent(IContainer container) {
      _parentContainer = container;
    }

    /// <summary>
    /// Fetches a binder for Dependency Injection
    /// </summary>
    /// <typeparam name="TContractor">The type of the binder that is thought to be created.</typeparam>
    /// <returns>The Binder based on a Container Implementation</returns>
    public IBinder<TContractor> Bind<TContractor>() {
      return InternalBind<TContractor>();
    }

    /// <summary>
    /// Bind an object to itself as a type.
    /// </summary>
    /// <typeparam name="TContractor">The type of the contractor that wills elf bind</typeparam>
    public IBindCondition<TContractor> BindSelf<TContractor>() where TContractor : class, new() {
      return InternalBind<TContractor>().AsSingle<TContractor>();
    }

    /// <summary>
    /// Builds a binder for internal usages.
    /// </summary>
    IBinder<TContractor> InternalBind<TContractor>() {
      IBinder<TContractor> binder = BinderProvider<TContractor>();
      binder.Bind<TContractor>(this);
      return binder;
    }

    /// <summary>
    /// Provides the construction of a binder.
    /// </summary>
    /// <typeparam name="TContractor">The type of the object the binder will be binding to.</typeparam>
    /// <returns>A created binder for Dependency Injection</returns>
    protected virtual IBinder<TContractor> BinderProvider<TContractor>() {
      return Activator.CreateInstance<ContainerBinder<TContractor>>();
    }

    /// <summary>
    /// Builds a condition for Dependency Injection
    /// </summary>
    /// <typeparam name="TContractor">The contractor that will have conditions</typeparam>
    /// <typeparam name="KProvider">The provider of the contractor</typeparam>
    /// <param name="provider">The instantiated provider</param>
    IInternalBindCondition<TContractor> BindConditionProvider<TContractor, KProvider>(KProvider provider) where KProvider : IProvider<TContractor> {
      return (BindCondition<TContractor>)Activator.CreateInstance(typeof(BindCondition<TContractor>), this, provider);
    }

    /// <summary>
    /// This method is the generic fetch that will obtain instances for injection.
    /// </summary>
    /// <typeparam name="TContractor">The type of the object to obtain.</typeparam>
    /// <returns>The instance based on Dependency Injection availablity per the type passed to the container.</returns>
    public TContractor Build<TContractor>() where TContractor : class {
      // Any unresolved contract or failed cast throws here, whereas Get simply returns null.
      Type contractType = typeof(TContractor);
      TContractor instance = Get(contractType) as TContractor;
      if (instance == null) {
        throw new NullReferenceException(string.Concat("Instance failed to be built! Must be register! Type: ", contractType));
      }

      return instance;
    }

    /// <summary>
    /// Gets a instance created by a provider.
    /// </summary>
    /// <param name="contract">The type of the object that needs to be obtain.</param>
    /// <returns>An instance based on the availability of the provider for a Type, otherwise null. </returns>
    public object Get(Type contract) {
      object dependency = null;

      //Inherited Container Access
      //Ideally linked containers are used to allow sibling shared scope without using a huge scalable single container.
      if (_crossLinkedContainer != null) {
        dependency = _crossLinkedContainer.Get(contract);
      }

      //This will utilize the parent container for Scope. Parent Containers can slow down fetching due to the hierarchy of containerization.
      if (dependency == null && _parentContainer != null) {
        dependency = _parentContainer.Get(contract);
      }

      //Lastly we will build a dependency which can be constructors, bind conditions, singletons, caches. Based on the provider.
      if (dependency == null && _providers != null && _providers.TryGetValue(contract, out IProvider provider)) {
        // When _instances is null after disposal, this falls to the else branch and
        // _instances[contract] throws.
        if (_instances != null && _instances.ContainsKey(contract) == false) {
          dependency = CreateDependency(contract, provider);
        } else {
          dependency = _instances[contract];
        }
      }

      return dependency;
    }

    /// <summary>
    /// Gets a instance created by the provider.
    /// </summary>
    /// <typeparam name="T">The object type that needs to be obtain</typeparam>
    /// <returns>An instance based on the availability of the provider for a Type. </returns>
    public T Get<T>() {
      return (T)Get(typeof(T));
    }

    /// <summary>
    /// Creates a dependency based on the loaded provider.
    /// </summary>
    /// <param name="contract">The type that is being referenced</param>
    /// <param name="provider">The Provider being used.</param>
    /// <returns>The Created Object.</returns>
    object CreateDependency(Type contract, IProvider provider) {
      object instance = null;

      //We are seeing if the instances contain the contract to see if we already have an instance
      if (provider != null && _instances.TryGetValue(contract, out instance) == false) {
        //Now we Create an instance
        instance = CreateInstance(provider, contract);

        // IPullInject objects inject themselves instead of attribute injection, then get
        // Initialize, ticker registration and disposal tracking as Inject gives them.
        if (instance is IPullInject) {
          InternalInject(instance);
        } else {
          InternalPropertyInject(instance);
        }
      }

      return instance;
    }

    /// <summary>
    /// Creates an instance based on the provider and contract.
    /// </summary>
    /// <param name="provider">The provider with instance information</param>
    /// <param name="contract">The type that needs to be resolved.</param>
    /// <returns>The object created if possible. This can return null on missing data.</returns>
    object CreateInstance(IProvider provider, Type contract) {
      object instance = null;

      Type contractType = provider.Contract;

      ConstructorInfo[] constructorInfos = null;

      //Based on the provider and the lifetime of an object creation, we will construct based on these lifetimes.
      //PrefabProviders are one time lifetimes and are the only ones that should not be constructed with anything.
      if (provider.HasInstance == false) {
        // Constructors are cached by the provider's Contract type, which they are read from.
        if (_cachedConstructors != null && _cachedConstructors.TryGetValue(contractType, out constructorInfos) == false) {
          constructorInfos = contractType.GetConstructors(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
          _cachedConstructors[contractType] = constructorInfos;
        }

        //Loop through the available constructors of the contractType
        if (constructorInfos != null && constructorInfos.Length > 0) {
          // The first constructor that has at least one parameter wins, in reflection order.
          // Parameterless constructors are never invoked here and are left to provider.Create.
          for (int i = 0; i < constructorInfos.Length; i++) {
            ConstructorInfo singleConstructorInfo = constructorInfos[i];
            if (singleConstructorInfo != null) {
              //After setting the active constructor, we grab the conditional parameters for injection
              ParameterInfo[] parameterInfos = singleConstructorInfo.GetParameters();
              if (parameterInfos != null && parameterInfos.Length > 0) {
                //Injects constructor using the Parameter Infos
                instance = InjectConstructor(singleConstructorInfo, parameterInfos, contract);
                break;
              }
            }
          }
        }
      }

      //If the object is created based on constructors then this path is not needed.
      if (instance == null) {
        instance = provider.Create();
      }

      //Cache the instance if its an asSingle only
      if (provider.Type == ProviderType.AsSingle && instance != null && _instances.ContainsKey(contract) == false) {
        _instances.Add(contract, instance);

        //A provider shared by a chained bind keeps one instance for every contract it serves.
        foreach (KeyValuePair<Type, IProvider> pair in _providers) {
          if (pair.Value == provider && _instances.ContainsKey(pair.Key) == false) {
            _instances.Add(pair.Key, instance);
          }
        }
      }

      return instance;
    }

    /// <summary>
    /// Injects an already created object for injection.
    /// </summary>
    /// <typeparam name="TContractor">The contractor type</typeparam>
    /// <param name="instance">The instance of the Contractor</param>
    public TContractor Inject<TContractor>(TContractor instance) where TContractor : class {
      if (instance != null) {
        // Inject runs Initialize, ticker registration and disposal tracking for IPullInject
        // instances too, as CreateDependency does.
        InternalInject(instance);
      }

      return instance;
    }

    /// <summary>
    /// Injects into an instance and other built in injection requirements for an object
    /// This method must be called instead of Inject() as it changes the scope of this method
    /// to prevent overloading methods causing issues. 
    /// </summary>
    /// <typeparam name="TContractor">The concrete instance to inject</typeparam>
    /// <param name="instance">The instance to inject</param>
    void InternalInject<TContractor>(TContractor instance) where TContractor : class {
      if (instance != null) {
        Type type = instance.GetType();
        //Fetch properties with InjectAttribute
        //To support future proofing overrides this will look at
        //the contract type for the attribute, not the usage type.
        //This allows base class overriding.

        if (instance is IPullInject pullInject) {
          pullInject.PullInject(this);
        } else {
          FindProperties(instance, type, typeof(InjectAttribute), _injectProperties);
        }

        if (instance is IInitialize initializeInstance) {
          initializeInstance.Initialize();
        }

        if (instance is IBaseTicker tickableInstance) {
          _tickersCreated.Add(tickableInstance);
          Ticker.Add(tickableInstance);
        }

        if (_disposables != null) {
          IDisposable disposable = instance as IDisposable;
          if (disposable != null) {
            _disposables.Add(disposable);
          }
        }
      } else {
        throw new NullReferenceException("Attempted to inject into an invalid instance!");
      }
    }

    /// <summary>
    /// Latent or delayed instance injection. This will inject anything that needs to be injected.
    /// Execution order depends on what is delayed injected and how many classes want this instance.
    /// </summary>
    /// <typeparam name="TContractor">The instance that will be injected.</typeparam>
    /// <param name="instance">The instance to inject.</param>
    public TContractor DelayInject<TContractor>(TContractor instance) where TContractor : class {
      if (instance != null) {
        InternalDelayInject(instance);
      }

      return instance;
    }

    /// <summary>
    /// Latent or delayed instance injection. This will inject anything that needs to be injected.
    /// Execution order depends on what is delayed injected and how many classes want this instance.
    /// </summary>
    /// <typeparam name="TContractor">The instance that will be injected.</typeparam>
    /// <typeparam name="FInjectable">The type of the instance to inject.</typeparam>
    public void DelayInject<TContractor, FInjectable>() where TContractor : class where FInjectable : class {
      Type contractType = typeof(FInjectable);
      // The local single cache is checked directly, without a provider lookup. The parent is
      // consulted only when there is no local single, and the cross link is never consulted.
      if (_instances != null && _instances.TryGetValue(contractType, out object item)) {
        InternalDelayInject(item);
      } else if (_parentContainer != null) {
        object parentItem = _parentContainer.Get(contractType);

        if (parentItem != null) {
          InternalDelayInject(parentItem);
        }
      }
    }

    /// <summary>
    /// This method is the actual delay injection.
    /// This method must be called instead of DelayInject() as it changes the scope of this method
    /// to prevent overloading methods causing issues. 
    /// </summary>
    /// <typeparam name="TContractor">The instance that will be injected.</typeparam>
    /// <param name="instance">The instance to inject.</param>
    void InternalDelayInject<TContractor>(TContractor instance) where TContractor : class {
      Type contractType = instance.GetType();
      //Fetch properties with InjectAttribute
      //To support future proofing overrides this will look at
      //the contract type for the attribute, not the usage type.
      //This allows base class overriding.

      if (instance != null) {
        // DelayedInitialize runs only if at least one DelayInject property actually received a
        // value.
        bool delayed = FindProperties(instance, contractType, typeof(DelayInjectAttribute), _lateInjectProperties);

        if (delayed && instance is IDelayedInitialize delayedInitialize) {
          delayedInitialize.DelayedInitialize();
        }
      } else {
        throw new NullReferenceException($"Attempted to delay inject into an invalid instance! Type: {contractType}");
      }
    }

    /// <summary>
    /// This method is to find properties within a contractor type and to begin the injections.
    /// </summary>
    /// <returns>Returns true when properties are found</returns>
    bool FindProperties<TContractor>(TContractor instance, Type contractType, Type injectAttributeType, Dictionary<Type, MemberInfo[]> container) where TContractor : class {
      MemberInfo[] memberInfos = null;
      bool hadProperty = false;

      //If bind exists
      if (_injectProperties != null && contractType != null) {
        //See if the bind has already been cached to work with.
        //if not then find the properties that are decorated with this attribute
        if (container.TryGetValue(contractType, out memberInfos) == false) {
          memberInfos = contractType.FindMembers(
            MemberTypes.Property, //What is the memberType
            BindingFlags.Instance | //What BindingFlags should I look at
            BindingFlags.Public |
            BindingFlags.NonPublic |
            BindingFlags.SetProperty,
            DelegateToSearchCriteria,//Predicate if filter doesn't fit this type.
            injectAttributeType);

          container[contractType] = memberInfos;
        }

        //Inject the properties
        if (memberInfos != null && memberInfos.Length > 0) {
          // This records the instance being filled so that InjectConstructor can throw if a
          // constructor argument resolves to this same object. It is reset once the properties are filled.
          _injectedInstance = instance;
          try {
            for (int i = 0; i < memberInfos.Length; i++) {
              // The IsDefined inherit flag is true, but the property search uses the runtime type,
              // so inherited nonpublic properties may not be found.
              hadProperty |= InjectProperty(instance, memberInfos[i] as PropertyInfo, contractType, injectAttributeType);
            }
          } finally {
            _injectedInstance = null;
          }
        }
      }

      return hadProperty;
    }

    /// <summary>
    /// This method injects the property type based on the instance and the attribute provided.
    /// </summary>
    /// <returns>Returns true if property injection was expecting.</returns>
    bool InjectProperty<TContractor>(TContractor instance, PropertyInfo propertyInfo, Type contractType, Type injectionAtribute) {
      //The container has the highest order of injection and will
      //not be available from the Dependency Injection Service
      bool injected = false;
      // An IContainer property always receives this container rather than being resolved, and it
      // does not count as injected.
      if (propertyInfo.PropertyType == typeof(IContainer)) {
        propertyInfo.SetValue(instance, this);
      } else {
        object result = Get(propertyInfo.PropertyType);
        if (result != null) {
          injected = true;
          propertyInfo.SetValue(instance, result, null);
        } else if (injectionAtribute == typeof(InjectAttribute)) {
          throw new NullReferenceException($"Injecting property that is null! PropertyType: {propertyInfo.PropertyType} ContractType: {contractType}");
        }
      }

      return injected;
    }

    /// <summary>
    /// This method is the internal access to injecting properties.
    /// </summary>
    /// <typeparam name="TContractor">The instance type</typeparam>
    /// <param name="instance">The instance</param>
    void InternalPropertyInject<TContractor>(TContractor instance) where TContractor : class {
      // This throws on null, so the later null check is always true.
      if (instance == null) {
        throw new NullReferenceException($"Instance cannot be null! type: {typeof(TContractor)}");
      }

      if (instance != null) {
        Type contractType = instance.GetType();
        Type injectAttributeType = typeof(InjectAttribute);
        MemberInfo[] memberInfos = null;

        //If bind exists
        if (_injectProperties != null) {
          //See if the bind has already been cached to work with.
          //if not then find the properties that are decorated with this attribute
          if (_injectProperties.TryGetValue(contractType, out memberInfos) == false) {
            memberInfos = contractType.FindMembers(
              MemberTypes.Property, //What is the memberType
              BindingFlags.Instance | //What BindingFlags should I look at
              BindingFlags.Public |
              BindingFlags.NonPublic |
              BindingFlags.SetProperty,
              DelegateToSearchCriteria,//Predicate if filter doesn't fit this type.
              injectAttributeType);

            _injectProperties[contractType] = memberInfos;
          }

          //Inject the properties
          if (memberInfos != null && memberInfos.Length > 0) {
            for (int i = 0; i < memberInfos.Length; i++) {
              InjectProperty(instance, memberInfos[i] as PropertyInfo, contractType, injectAttributeType);
            }
          }
        }

        if (instance is IInitialize initialize) {
          initialize.Initialize();
        }

        //Lastly try to add a tickable.
        //I put this at the bottom since I want the active instance if some weirdness happens.
        if (instance is IBaseTicker ticker) {
          _tickersCreated.Add(ticker);
          Ticker.Add(ticker);
        }

        //Allow further control of disposable objects
        if (_disposables != null) {
          IDisposable disposable = instance as IDisposable;
          if (disposable != null) {
            _disposables.Add(disposable);
          }
        }
      }
    }

    /// <summary>
    /// This search criteria is used for find members method to sort out the attribute.
    /// </summary>
    static bool DelegateToSearchCriteria(MemberInfo memberInfo, object searchObject) {
      return memberInfo.IsDefined((Type)searchObject, true);
    }

    /// <summary>
    /// This method calls for all the objects instantiated from the container after all caches are created.
    /// This method should be used sparingly less only after all Dependency Injection has been declared
    /// and after all classes have been initialized. 
    /// </summary>
    public void LateInitialize() {
      if (_instances != null && _instances.Count > 0) {
        // Only cached singles are visited, so transients and externally injected objects never get
        // LateInitialize.
        foreach (KeyValuePair<Type, object> value in _instances) {
          if (value.Value is ILateInitialize) {
            (value.Value as ILateInitialize).LateInitialize();
          }
        }
      }
    }

    /// <summary>
    /// Each parameter is resolved through Get. A null result falls back to the contract's
    /// bind-condition arguments and may still be null, in which case Invoke passes null.
    /// </summary>
    object InjectConstructor(ConstructorInfo constructorInfo, ParameterInfo[] parameters, Type contractType) {
      object instance = null;
      if (constructorInfo != null && parameters != null && parameters.Length > 0) {
        int length = parameters.Length;

        object[] objs = new object[length];
        for (int i = 0; i < length; i++) {
          ParameterInfo parameter = parameters[i];
          try {
            object value = Get(parameter.ParameterType);

            //Protection from circular dependencies. This occurs when one
            //class requires a constructor to pass into another class, which their constructor
            //requires an object passed into the constructor. Imagine GameManager constructor
            //expects some values from a class then passes that class to other classes. And
            //those classes in turn expects other values from the GameManager class sending it into
            //a circular dependency.
            if (_injectedInstance != null && _injectedInstance == value) {
              throw new BadPracticeException($"You are attempting a circular dependency! Rethink your code design. Constructor Parameter: {parameter.ParameterType}");
            }

            //This allows a fallback during instantiation if the object is null but there is a bind record.
            if (value == null && _conditionals != null && _conditionals.TryGetValue(contractType, out IInternalBindCondition condition)) {
              value = condition.GetArgument(parameter.ParameterType);
            }

            objs[i] = value;
          } catch (StackOverflowException stackOverException) {
            Logger?.LogError("Failed to inject parameter due to StackOverflow: {0} parameter: {1} ContractType: {2}", stackOverException, parameter, contractType);
          }
        }

        instance = constructorInfo.Invoke(objs);
      }

      return instance;
    }

    /// <summary>
    /// Conditional Error Logging
    /// </summary>
    /// <param name="message">The message to log</param>
    [System.Diagnostics.Conditional("DEBUG")]
    void LogConditionalError(string message) {
      Logger?.LogError(message);
    }

    /// <summary>
    /// Removes the contract from the provider and instances
    /// </summary>
    /// <typeparam name="TContractor">The Target instance to remove.</typeparam>
    public void Release<TContractor>() where TContractor : class {
      Type contractType = typeof(TContractor);

      // Any bind condition registered for the type stays in _conditionals until a later Register
      // replaces it.
      if (_providers != null && _providers.ContainsKey(contractType)) {
        _providers.Remove(contractType);
      }

      if (_instances != null && _instances.ContainsKey(contractType)) {
        _instances.Remove(contractType);
      }
    }

    /// <summary>
    /// Registers and warms a binder with the contractor type, provider type, and binder.
    /// </summary>
    /// <typeparam name="T">The contractor type</typeparam>
    /// <typeparam name="K">The Provider of Behavior type</typeparam>
    /// <param name="type">The contractor type</param>
    /// <param name="provider">The Provider of behavior</param>
    public IBindCondition<T> Register<T, K>(Type type, K provider) where K : IProvider<T> {
      IInternalBindCondition<T> result = BindConditionProvider<T, K>(provider);

      //register the core framework with the binders
      if (_providers != null) {
        // A later bind replaces the provider, and the bind condition with its arguments.
        _providers[type] = provider;
      }

      if (_conditionals != null) {
        _conditionals[type] = result;
      }

      return result;
    }

    /// <summary>
    /// Adding instances for non-lazy creations
    /// </summary>
    /// <param name="bindCondition">The bind condition holding the provider</param>
    public void AddNonLazyObject(IInternalBindCondition bindCondition) {
      if (bindCondition != null && _nonLazyCreation != null) {
        IProvider result = bindCondition.Provider;
        _nonLazyCreation.Add(result);
      }
    }

    /// <summary>
    /// Creates all non lazy object declared to this container.
    /// </summary>
    public void CreateNoNLazyObjects() {
      if (_nonLazyCreation != null && _nonLazyCreation.Count > 0) {
        int count = _nonLazyCreation.Count;
        for (int i = 0; i < count; i++) {
          IProvider provider = _nonLazyCreation[i];
          Type contract = null;

          //Yikes if we have a ton of these that could be a double loop
          if (_providers != null && _providers.Count > 0) {
            // This is a reverse lookup from provider to contract, one dictionary scan per non-lazy
            // entry. If the provider is not registered, contract stays null and the entry is
            // skipped.
            foreach (KeyValuePair<Type, IProvider> pair in _providers) {
              if (pair.Value == provider) {
                contract = pair.Key;
                break;
              }
            }
          }

          if (provider != null && contract != null && _instances.TryGetValue(contract, out object instance) == false) {
            //Now we Create an instance
            instance = CreateInstance(provider, contract);

            if (instance is IPullInject) {
              InternalInject(instance);
            } else {
              InternalPropertyInject(instance);
            }
          }
        }
      }
    }

    /// <summary>
    /// Sets a container that will be able to use this container
    /// </summary>
    /// <param name="container">The container to link</param>
    public void CreateCrossLink(IContainer container) {
      _crossLinkedContainer = container;
    }
  }
}
