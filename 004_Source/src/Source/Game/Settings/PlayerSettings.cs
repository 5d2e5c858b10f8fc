/*
 * Serializable struct of per-player tuning values and drawing toggles, with read-only properties
 * over fields set in the inspector.
 */
using UnityEngine;

namespace Source.Game.Settings
{
    /// <summary>
    /// No field has an initializer, so each value is zero or false until it is set in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public struct PlayerSettings
    {
        [SerializeField] private bool _drawCollisions;
        [SerializeField] private bool _drawVelocity;

        [SerializeField] private Vector2 _ammoCircleOffset;
        [SerializeField] private Vector2 _fuelGaugeOffset;
        [SerializeField] private float   _fuelGaugeRotation;

        /// <summary>
        /// The tooltip gives the only stated unit: this cooldown is in seconds.
        /// </summary>
        [SerializeField, Tooltip("Seconds after secondary weapon has been depleted that the primary weapon can start firing")]
        private float _postSecondaryFireCooldown;

        [SerializeField] private float _runMaxSpeed;
        [SerializeField] private float _killStreakParticleExtendRatio;

        public bool DrawCollisions              => _drawCollisions;
        public bool DrawVelocity                => _drawVelocity;
        public Vector2 AmmoCircleOffset         => _ammoCircleOffset;
        public Vector2 FuelGaugeOffset          => _fuelGaugeOffset;
        public float FuelGaugeRotation          => _fuelGaugeRotation;
        public float PostSecondaryFireCooldown  => _postSecondaryFireCooldown;
        public float RunMaxSpeed                => _runMaxSpeed;
        public float KillStreakParticleExtendRatio  => _killStreakParticleExtendRatio;
    }
}
