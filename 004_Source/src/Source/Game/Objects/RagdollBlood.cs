/*
 * A pooled blood particle effect that Ragdoll spawns from a factory; stopping it halts emission
 * but lets existing particles finish.
 */
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Objects
{
    public class RagdollBlood : MonoPoolable
    {
        [SerializeField]
        private ParticleSystem _particleSystem;

        public void PlayEffect()
        {
            if (!ReferenceEquals(_particleSystem, null))
            {
                _particleSystem.Play();
            }
        }
        public void StopEffect()
        {
            if (!ReferenceEquals(_particleSystem, null))
            {
                _particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
}
