/*
 * These tests drive the SYBEVAN dependency-injection Container directly. Small nested types count
 * or flag each lifecycle call they receive, such as initialize, late initialize, delayed
 * initialize, tick and dispose, so the tests can check how often each call came. The tests cover
 * single, transient, prefab and factory bindings, non-lazy creation, constructor arguments,
 * property injection, parent and child containers, and release and dispose. Only the prefab and
 * tick tests run engine frames, through FrameLoop.
 */
using System;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Providers;
using SYBEVAN.Tickers;
using UnityEngine;
using Xunit;

namespace Game.Tests.Foundation
{
    [Collection("Engine")]
    public sealed class ContainerTests : IDisposable
    {
        /// <summary>
        /// The engine state lets the prefab test make GameObjects and the tick test run a frame.
        /// </summary>
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        public interface IWeaponStore { }

        /// <summary>
        /// The counters show that each lifecycle call arrives once; the Disposed flag shows that
        /// the container disposed an instance it built.
        /// </summary>
        public sealed class WeaponStore : IWeaponStore, IInitialize, ILateInitialize, IDisposable
        {
            public int Initialized;
            public int LateInitialized;
            public bool Disposed;

            public void Initialize() => Initialized++;
            public void LateInitialize() => LateInitialized++;
            public void Dispose() => Disposed = true;
        }

        /// <summary>
        /// Shop gets its store only through its constructor, so it checks constructor injection.
        /// </summary>
        public sealed class Shop
        {
            public Shop(IWeaponStore store) { Store = store; }
            public IWeaponStore Store { get; }
        }

        public sealed class Greeter
        {
            /// <summary>
            /// A string and an int, so that WithArguments can be checked by order and by type.
            /// </summary>
            public Greeter(string greeting, int times) { Greeting = greeting; Times = times; }
            public string Greeting { get; }
            public int Times { get; }
        }

        public sealed class Counter
        {
            /// <summary>
            /// The counter is static, so each test that reads it first resets it to zero.
            /// </summary>
            public static int Built;
            public Counter() { Built++; }
        }

        /// <summary>
        /// Store is filled by Inject, but Shop only by DelayInject, which also calls
        /// DelayedInitialize.
        /// </summary>
        public sealed class Hud : IDelayedInitialize
        {
            [Inject] public IWeaponStore Store { get; set; }
            [DelayInject] public Shop Shop { get; set; }
            public bool DelayedInitialized;
            public void DelayedInitialize() => DelayedInitialized = true;
        }

        public sealed class Radar
        {
            public Radar(Hud hud) { Hud = hud; }
            public Hud Hud { get; }
        }

        public sealed class Pickup : MonoBehaviour { public int Value; }

        /// <summary>
        /// Beacon fetches its store itself in PullInject instead of taking it through a
        /// constructor.
        /// </summary>
        public sealed class Beacon : IPullInject, IInitialize, ITickable, IDisposable
        {
            public IWeaponStore Store;
            public bool Initialized;
            public int Ticks;
            public bool Disposed;

            public void PullInject(IContainer container) => Store = container.Get<IWeaponStore>();
            public void Initialize() => Initialized = true;
            public void Tick() => Ticks++;
            public void Dispose() => Disposed = true;
        }

        /// <summary>
        /// A transient provider that counts its Create calls and builds a Shop with no store.
        /// </summary>
        private sealed class ShopFactory : IProvider<Shop>
        {
            public int Calls;
            public Type Contract => typeof(Shop);
            public ProviderType Type => ProviderType.Transient;
            public bool HasInstance => true;
            public object Create() { Calls++; return new Shop(null); }
        }

        [Fact]
        public void SingleBindingGivesOneInstanceAndInjectsConstructors()
        {
            var container = new Container();
            // AsSingle<T> builds the instance when it is first asked for, not at binding.
            container.Bind<IWeaponStore>().AsSingle<WeaponStore>();
            container.Bind<Shop>().AsSingle<Shop>();

            var store = container.Get<IWeaponStore>();
            var shop = container.Get<Shop>();

            Assert.Same(store, container.Get<IWeaponStore>());
            Assert.Same(store, shop.Store);
            // Initialize runs once, although the store was resolved twice and injected into Shop.
            Assert.Equal(1, ((WeaponStore)store).Initialized);
        }

        [Fact]
        public void TransientBindingGivesNewInstanceEachTime()
        {
            var container = new Container();
            // AsSingle with an instance binds that object as it is.
            container.Bind<IWeaponStore>().AsSingle(new WeaponStore());
            container.Bind<Shop>().AsTransient<Shop>();

            Assert.NotSame(container.Get<Shop>(), container.Get<Shop>());
        }

        [Fact]
        public void PrefabBindingInstantiatesTheTemplateOnce()
        {
            Pickup template = FrameLoop.CreatePrefab("Pickup", typeof(Pickup)).GetComponent<Pickup>();
            // Value is changed on the template so the test can tell a copy from a fresh component.
            template.Value = 7;
            var container = new Container();
            container.Bind<Pickup>().AsPrefab(template);

            Pickup pickup = container.Get<Pickup>();

            Assert.NotSame(template, pickup);
            Assert.Equal(7, pickup.Value);
            Assert.True(pickup.gameObject.activeInHierarchy);
            // The second Get returns the same copy, so the template is copied only once.
            Assert.Same(pickup, container.Get<Pickup>());
        }

        [Fact]
        public void FactoryBindingAsksTheProviderEachTime()
        {
            var factory = new ShopFactory();
            var container = new Container();
            container.Bind<Shop>().ToFactory(factory);

            Assert.NotSame(container.Get<Shop>(), container.Get<Shop>());
            // Two Gets made two Create calls.
            Assert.Equal(2, factory.Calls);
        }

        [Fact]
        public void NonLazyBindingIsBuiltByCreateNoNLazyObjects()
        {
            Counter.Built = 0;
            var container = new Container();
            container.Bind<Counter>().AsSingle<Counter>().NonLazy();
            // NonLazy alone builds nothing.
            Assert.Equal(0, Counter.Built);

            container.CreateNoNLazyObjects();

            Assert.Equal(1, Counter.Built);
            container.Get<Counter>();
            // The later Get reuses the instance that CreateNoNLazyObjects built.
            Assert.Equal(1, Counter.Built);
        }

        [Fact]
        public void ReleasedNonLazyBindingIsSkippedByCreateNoNLazyObjects()
        {
            Counter.Built = 0;
            var container = new Container();
            container.Bind<Shop>().AsSingle<Shop>().NonLazy();
            container.Bind<Counter>().AsSingle<Counter>().NonLazy();
            // Only Counter is left non-lazy after the release, and it is built once.
            container.Release<Shop>();

            container.CreateNoNLazyObjects();

            Assert.Equal(1, Counter.Built);
        }

        [Fact]
        public void ChainedSingleBindingGivesBothContractsOneInstance()
        {
            var container = new Container();
            // The two chained contracts share one binding and one instance.
            container.Bind<IWeaponStore>().Bind<WeaponStore>().AsSingle<WeaponStore>();

            var store = container.Get<WeaponStore>();

            Assert.Same(store, container.Get<IWeaponStore>());
            // Resolving through two contracts still initializes the store only once.
            Assert.Equal(1, store.Initialized);
        }

        [Fact]
        public void WithArgumentsFillsConstructorParametersInOrder()
        {
            var container = new Container();
            // The arguments are matched to constructor parameters by position: "hi" to greeting, 3
            // to times.
            container.Bind<Greeter>().AsSingle<Greeter>().WithArguments("hi", 3);

            Greeter greeter = container.Get<Greeter>();

            Assert.Equal("hi", greeter.Greeting);
            Assert.Equal(3, greeter.Times);
        }

        [Fact]
        public void ReboundContractUsesTheNewArguments()
        {
            var container = new Container();
            container.Bind<Greeter>().AsSingle<Greeter>().WithArguments("hi", 3);
            // After the release and the rebind, the new arguments win; nothing from the first
            // binding is reused.
            container.Release<Greeter>();
            container.Bind<Greeter>().AsSingle<Greeter>().WithArguments("bye", 4);

            Greeter greeter = container.Get<Greeter>();

            Assert.Equal("bye", greeter.Greeting);
            Assert.Equal(4, greeter.Times);
        }

        [Fact]
        public void WithArgumentsOfTheWrongTypeThrows()
        {
            var container = new Container();
            // 5 cannot fill the string parameter; the failure comes at Get, not at binding.
            container.Bind<Greeter>().AsSingle<Greeter>().WithArguments(5, 3);

            Assert.ThrowsAny<Exception>(() => container.Get<Greeter>());
        }

        [Fact]
        public void InjectFillsPropertiesAndDelayInjectRunsDelayedInitialize()
        {
            var container = new Container();
            var store = new WeaponStore();
            container.Bind<IWeaponStore>().AsSingle(store);
            container.Bind<Shop>().AsSingle<Shop>();
            var hud = new Hud();

            container.Inject(hud);
            Assert.Same(store, hud.Store);
            Assert.Null(hud.Shop);

            // DelayInject fills only the [DelayInject] property; Inject above left it null.
            container.DelayInject(hud);
            Assert.Same(store, hud.Shop.Store);
            Assert.True(hud.DelayedInitialized);

            // The container's LateInitialize reaches the store that was bound as an instance,
            // once.
            container.LateInitialize();
            Assert.Equal(1, store.LateInitialized);
        }

        [Fact]
        public void ASingleInjectedIntoPropertiesCanLaterBeAConstructorArgument()
        {
            var container = new Container();
            var hud = new Hud();
            container.Bind<IWeaponStore>().AsSingle(new WeaponStore());
            container.Bind<Hud>().AsSingle(hud);
            container.Bind<Radar>().AsSingle<Radar>();

            // The Hud injected here is the same instance that Radar later receives as its
            // constructor argument.
            container.Inject(hud);

            Assert.Same(hud, container.Get<Radar>().Hud);
        }

        [Fact]
        public void InjectThrowsWhenAnInjectPropertyCannotBeResolved()
        {
            var container = new Container();

            // Hud's [Inject] property has no binding, so Inject fails with NullReferenceException.
            Assert.Throws<NullReferenceException>(() => container.Inject(new Hud()));
        }

        [Fact]
        public void ChildContainerResolvesFromItsParentButNotTheOtherWay()
        {
            var parent = new Container();
            var child = new Container(parent);
            var store = new WeaponStore();
            parent.Bind<IWeaponStore>().AsSingle(store);
            child.Bind<Shop>().AsSingle<Shop>();

            // The child resolves Shop's store from its parent.
            Assert.Same(store, child.Get<Shop>().Store);
            // The non-generic Get returns null for an unbound contract instead of throwing.
            Assert.Null(parent.Get(typeof(Shop)));
        }

        [Fact]
        public void ReleaseRemovesTheBindingAndDisposeDisposesWhatItBuilt()
        {
            var container = new Container();
            container.Bind<IWeaponStore>().AsSingle<WeaponStore>();
            var store = (WeaponStore)container.Get<IWeaponStore>();

            container.Release<IWeaponStore>();
            Assert.Null(container.Get(typeof(IWeaponStore)));

            // The store is disposed even though its binding was released before Dispose.
            container.Dispose();
            Assert.True(store.Disposed);
        }

        [Fact]
        public void APullInjectObjectItBuildsIsInitializedTickedAndDisposed()
        {
            var container = new Container();
            container.Bind<IWeaponStore>().AsSingle<WeaponStore>();
            container.Bind<Beacon>().AsSingle<Beacon>();
            // Beacon has two bindings, one as itself and one as a non-lazy ITickable; the loop
            // checks the instance got through each.
            container.Bind<ITickable>().AsSingle<Beacon>().NonLazy();
            var beacon = container.Get<Beacon>();
            container.CreateNoNLazyObjects();
            var early = (Beacon)container.Get<ITickable>();

            // One frame with a 0.01 delta gives each instance one Tick.
            FrameLoop.RunFrame(0.01f);
            container.Dispose();

            foreach (Beacon built in new[] { beacon, early })
            {
                Assert.NotNull(built.Store);
                Assert.True(built.Initialized);
                Assert.Equal(1, built.Ticks);
                Assert.True(built.Disposed);
            }
        }

        [Fact]
        public void BuildThrowsForAnUnboundContract()
        {
            var container = new Container();

            // Build<Shop> throws NullReferenceException here, where nothing at all is bound.
            Assert.Throws<NullReferenceException>(() => container.Build<Shop>());
        }
    }
}
