/*
 * Three particle variants: left, right and air.
 */
using UnityEngine;

namespace Source.Game.VisualEffects
{
    public enum ParticleEffectType
    {
        Left,
        Right,
        Air
    }
}
