/*
 * Serializable inspector data for animation tuning: a hard-landing audio event plus float limits
 * for fire rate, fall, hard-landing audio velocity and horizontal speed, defaulting to 500, 19, 19
 * and 10.
 */
using System;
using Source.Core.Audio;
using UnityEngine;

namespace Source.Game.Settings
{
    [Serializable]
    public class AnimationSettings
    {
        [SerializeField]
        private AudioEvent _hardSFXLanding;
        [SerializeField]
        private float _maxRateOfFire = 500;
        [SerializeField]
        private float _maxFallHeight = 19f;
        [SerializeField]
        private float _hardLandingAudioVelocity = 19f;
        [SerializeField]
        private float _maxHorizontalSpeed = 10f;

        public float MaxRateOfFire => _maxRateOfFire;
        /// <summary>
        /// Reads the serialized _maxFallHeight field under the name MaxFallVelocity.
        /// </summary>
        public float MaxFallVelocity => _maxFallHeight;
        public float HardLandingAudioVelocity => _hardLandingAudioVelocity;
        public float MaxHorizontalSpeed => _maxHorizontalSpeed;
        public AudioEvent HardLandingSFX => _hardSFXLanding;
    }
}
