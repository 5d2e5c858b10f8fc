/*
 * Pooled factory of SpawnPod instances built from a prefab, with an initial size defaulting to 10.
 */
using Source.Game.VisualEffects;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Factories
{
    public sealed class SpawnPodFactory : MonoFactory<SpawnPod>
    {
        public SpawnPodFactory(SpawnPod prefab, int initialSize = 10) : base(prefab, initialSize) { }
    }
}
