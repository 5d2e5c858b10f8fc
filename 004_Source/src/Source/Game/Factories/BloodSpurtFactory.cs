/*
 * Pooled factory of BloodSquib instances built from a prefab, with an initial size defaulting to
 * 10.
 */
using Source.Game.VisualEffects;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Factories
{
    public sealed class BloodSpurtFactory : MonoFactory<BloodSquib>
    {
        public BloodSpurtFactory(BloodSquib prefab, int initialSize = 10) : base(prefab, initialSize) { }
    }
}
