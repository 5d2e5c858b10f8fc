/*
 * Drives NeonPickupFacade by hand, with no host. The test gives it a tick signal, a FakeService
 * client whose Timestep is 0.1 s and a pickup, then runs frames with set delta times.
 */
using System;
using System.Collections.Generic;
using Game.Tests.Foundation;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Game.Objects.Other.Client;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    [Collection("Engine")]
    public sealed class GameplayFacadeTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        [Fact]
        public void APickupFacadeGlidesBetweenTheServersTicks()
        {
            var postGameTick = new PostGameTickSignal();
            var facade = new GameObject("Pickup").AddComponent<NeonPickupFacade>();
            facade.PostGameTickSignal = postGameTick;
            facade.ArmajetClientService = FakeService<IArmajetClientService>.Create(new Dictionary<string, object> { ["Timestep"] = 0.1f });
            facade.Initialize();

            var pickup = new HealthPickup { Position = new Vector2D(1f, 2f) };
            facade.SetEntity(pickup);
            facade.OnEntitySpawned();
            Assert.Equal(new Vector3(1f, 2f, 0f), facade.transform.position);

            pickup.Position = new Vector2D(3f, 2f);
            // Worked example: the pickup moves from x 1 to x 3 over a 0.1 s tick. A 0.05 s frame
            // covers half of that and gives x 2, the next frame reaches 3, and a third holds at 3.
            postGameTick.Fire(0.1f);
            FrameLoop.RunFrame(0.05f);
            Assert.Equal(2f, facade.transform.position.x, 3);

            FrameLoop.RunFrame(0.05f);
            Assert.Equal(3f, facade.transform.position.x, 3);

            FrameLoop.RunFrame(0.05f);
            Assert.Equal(3f, facade.transform.position.x, 3);

            facade.OnEntityDespawned();
            FrameLoop.RunFrame();
            // Unity's overloaded == makes a destroyed object equal null.
            Assert.True(facade == null);
        }
    }
}
