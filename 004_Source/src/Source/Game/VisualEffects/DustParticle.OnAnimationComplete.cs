/*
 * Delegate type for callbacks that receive the DustParticle whose animation finished.
 */
using UnityEngine;

namespace Source.Game.VisualEffects
{
    public delegate void OnAnimationComplete(DustParticle dustParticle);
}
