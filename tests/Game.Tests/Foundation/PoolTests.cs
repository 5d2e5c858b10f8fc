using System;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;
using Xunit;

namespace Game.Tests.Foundation
{
    [Collection("Engine")]
    public sealed class PoolTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        public sealed class Bullet : MonoPoolable { }

        public sealed class Spark : Poolable { }

        private static Bullet BulletPrefab() => FrameLoop.CreatePrefab("Bullet", typeof(Bullet)).GetComponent<Bullet>();

        [Fact]
        public void MonoFactorySpawnsFromThePoolGrowsWhenEmptyAndClears()
        {
            // The pool starts with 2 inactive bullets, and the third Spawn grows it to 3.
            var factory = new MonoFactory<Bullet>(BulletPrefab(), 2);
            factory.Initialize();
            Assert.Equal(2, factory.Available);
            Assert.All(factory.Objects, b => Assert.False(b.gameObject.activeSelf));

            Bullet first = factory.Spawn();
            Bullet second = factory.Spawn();
            Bullet third = factory.Spawn();

            Assert.True(first.gameObject.activeSelf && first.Active);
            Assert.Equal(3, factory.Available);
            Assert.Equal(3, factory.GetTotalActive());

            factory.Despawn(second);
            Assert.False(second.gameObject.activeSelf);
            // A despawned object is handed out again by the next Spawn.
            Assert.Same(second, factory.Spawn());

            factory.Clear();
            // Unity destroys objects at the end of the frame, so the overloaded == null check on
            // first holds only after RunFrame.
            FrameLoop.RunFrame();
            Assert.Equal(0, factory.Available);
            Assert.True(first == null);
        }

        [Fact]
        public void ObjectFactoryBuildsItsPoolThroughTheContainer()
        {
            var container = new Container();
            container.Bind<Spark>().AsTransient<Spark>();
            var factory = new ObjectFactory<Spark>(container, 1);
            factory.Initialize();

            Spark first = factory.Spawn();
            Spark second = factory.Spawn();

            Assert.NotSame(first, second);
            // Pool size 1 grows to 2 on the second Spawn. Each instance comes from the container's
            // transient binding.
            Assert.Equal(2, factory.PoolSize);
            factory.Despawn(first);
            Assert.False(first.Active);
            Assert.Same(first, factory.Spawn());
        }

        [Fact]
        public void MonoDepotSpawnsByHashAndLogsAMiss()
        {
            var log = new RecordingLog();
            var depot = new MonoDepot<Bullet, MonoFactory<Bullet>>(1) { Logger = log };
            int hash = MonoDepotHelper.GenerateHash(5, 2);
            depot.AddFactory(hash, BulletPrefab());

            // Pins the exact value GenerateHash(5, 2) produces.
            Assert.Equal(8197, hash);
            Assert.True(depot.Contains(hash));
            Bullet bullet = depot.Spawn(hash);
            Assert.True(bullet.Active);
            depot.Despawn(hash, bullet);
            Assert.False(bullet.Active);

            // A missing hash returns null and logs exactly one error instead of throwing.
            Assert.Null(depot.Spawn(MonoDepotHelper.GenerateHash(6, 0)));
            Assert.Single(log.Errors);
        }
    }
}
