using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    /// <summary>
    ///     Generator Trail class represents a trail effect that is controlled by some particle generator, such as a Unity
    ///     Particle System.
    /// </summary>
    public class GeneratorTrail : BaseProjectileTrail
    {
        [SerializeField]
        protected ParticleSystem _particleSystem;

        /// <summary>
        ///     Returns true if the particle generator is at maximum life, indicating that no new particles can be created just yet because none
        ///     have expired.
        /// </summary>
        protected bool IsAtMaxLife
        {
            // True only when the live particle count equals the configured maximum.
            get { return (_particleSystem != null && _particleSystem.particleCount == _particleSystem.main.maxParticles); }
        }

        protected override void ClearTrailImplementation()
        {
            if (_particleSystem != null)
            {
                // Stop lets existing particles finish their lifetime instead of removing them at
                // once.
                _particleSystem.Stop();
            }
        }

        protected override void DoTravel(float distance, Transform destination, Vector2 destinationPoint)
        {
        }

        protected override void ResetTrailImplementation()
        {
        }

        protected override void SetTrailStateImplementation(bool enable)
        {
            if (_particleSystem != null)
            {
                if (enable)
                {
                    _particleSystem.Play();
                }
                else
                {
                    _particleSystem.Stop();
                }
            }
        }

        protected override void UpdateTrailImplementation()
        {
        }
    }
}
