/*
 * Pooled factory of Gib3d instances built from a prefab, with an initial size defaulting to 10.
 */
using Source.Game.Objects;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Factories
{
    public sealed class GibFactory : MonoFactory<Gib3d>
    {
        public GibFactory(Gib3d prefab, int initialSize = 10) : base(prefab, initialSize) { }
    }
}
