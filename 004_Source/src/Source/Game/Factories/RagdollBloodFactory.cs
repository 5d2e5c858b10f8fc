/*
 * Pooled factory of RagdollBlood instances built from a prefab, with an initial size defaulting to
 * 10.
 */
using Source.Game.Objects;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Factories
{
    public sealed class RagdollBloodFactory : MonoFactory<RagdollBlood>
    {
        public RagdollBloodFactory(RagdollBlood prefab, int initialSize = 10) : base(prefab, initialSize) { }
    }
}
