/*
 * Serializable struct of three read-only projectile tuning values, each zero unless set in the
 * inspector.
 */
using UnityEngine;

namespace Source.Game.Settings
{
    [System.Serializable]
    public struct ProjectileSettings
    {
        [SerializeField] private float _twistModifier;
        [SerializeField] private float _rotations;
        [SerializeField] private float _bounceRestitution;

        public float TwistModifier      => _twistModifier;
        public float Rotations          => _rotations;
        public float BounceRestitution  => _bounceRestitution;
    }
}
