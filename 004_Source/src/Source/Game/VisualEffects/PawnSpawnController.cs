/*
 * Shows spawn-pod effects at a given position and normal, taking pods from a pooled factory and
 * returning them when their despawn animation completes. The logger and factory arrive through
 * Inject properties rather than the constructor. Initialize only checks the factory and logs when
 * it is missing. Spawn does nothing when the factory is absent or returns null.
 */
using System;

using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;

using Source.Game.Factories;
using Source.Game.VisualEffects;

using UnityEngine;

namespace Source.Game.VisualEffects
{
    public sealed class PawnSpawnController : IPawnSpawnController, IInitialize, IDisposable
    {
        private ISBMLog _logger;

        private SpawnPodFactory _spawnPodFactory;

        public PawnSpawnController()
        {
        }

        [Inject] public ISBMLog Logger { get => _logger; set => _logger = value; }

        [Inject] public SpawnPodFactory SpawnPodFactory { get => _spawnPodFactory; set => _spawnPodFactory = value; }

        public void Initialize()
        {
            if (_spawnPodFactory == null)
            {
                _logger.LogError("Spawn pod factory reference not injected!");
            }
        }

        public void Dispose()
        {
            _spawnPodFactory = null;
            _logger = null;
        }

        public void Spawn(Vector2 position, Vector2 normal)
        {
            if (_spawnPodFactory != null)
            {
                SpawnPod spawnPod = _spawnPodFactory.Spawn();

                if (spawnPod != null)
                {
                    spawnPod.Spawn(position, normal);
                    // The handler is attached after the pod starts, so every pod spawned here is
                    // handed back to the factory when its animation ends.
                    spawnPod.DespawnAnimationComplete += OnDespawnAnimationComplete;
                }
            }
        }

        private void OnDespawnAnimationComplete(SpawnPod instance)
        {
            if (instance != null)
            {
                // Unsubscribing before despawning means a pod reused from the pool carries no
                // leftover handler from its previous use.
                instance.DespawnAnimationComplete -= OnDespawnAnimationComplete;
                _spawnPodFactory.Despawn(instance);
            }
        }
    }
}
