/*
 * Pooled factory of DustParticle instances built from a prefab, with an initial size defaulting to
 * 10.
 */
using Source.Game.VisualEffects;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Factories
{
    public sealed class DustParticleFactory : MonoFactory<DustParticle>
    {
        public DustParticleFactory(DustParticle prefab, int initialSize = 10) : base(prefab, initialSize) { }
    }
}
