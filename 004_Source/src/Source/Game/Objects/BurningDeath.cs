using SYBEVAN;
using UnityEngine;

namespace Source.Game.Objects
{
    /// <summary>
    /// Flames on a ragdoll killed by fire: started with the death, stopped and cleared when the
    /// ragdoll is reset for reuse.
    /// </summary>
    public class BurningDeath : SYBEVANBehaviour
    {
        #region Fields
        [SerializeField]
        private ParticleSystem _fireParticles;
        #endregion

        public void StartBurningDeath()
        {
            if (_fireParticles != null)
            {
                _fireParticles.Play();
            }
        }

        public void ResetBurningDeath()
        {
            if (_fireParticles != null)
            {
                _fireParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }
}
