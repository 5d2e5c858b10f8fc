/*
 * Drives a flamethrower particle system that starts on the first enable and keeps burning for at
 * least _trailMinSeconds, and pins itself to the start position each update.
 */
using System;
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    public sealed class FlameThrowerTrail : GeneratorTrail
    {
        [SerializeField]
        private float _trailMinSeconds;

        private bool _isShooting;
        private float _duration;
        private ParticleSystemRenderer _renderer;

        protected override void Awake()
        {
            _renderer = gameObject.GetComponent<ParticleSystemRenderer>();
        }

        protected override void SetTrailStateImplementation(bool enable)
        {
            if (_particleSystem != null)
            {
                if (enable && !_isShooting)
                {
                    _isShooting = true;
                    _particleSystem.Play();
                    _duration = 0;
                }
                else if (_isShooting)
                {
                    // Time accrues only on calls made while shooting. A disable is honored once
                    // the summed frame times exceed _trailMinSeconds; an earlier disable is
                    // ignored and must be repeated.
                    _duration += Time.deltaTime;
                    if (!enable && _duration > _trailMinSeconds)
                    {
                        _particleSystem.Stop();
                        _isShooting = false;
                    }
                }
            }
        }

        public override void SetTrailPosition(Vector3 position)
        {
        }

        public override void SetIsFriendly(bool isFriendly)
        {
            if (_renderer != null && _renderer.material != null)
            {
                // true becomes 1 and false becomes 0 for the shader float.
                float value = Convert.ToSingle(isFriendly);
                _renderer.material.SetFloat("_Freindly", value);
            }
        }

        protected override void UpdateTrailImplementation()
        {
            if (_transform != null)
            {
                // SetTrailPosition is empty, so local position comes only from _startPosition.
                _transform.localPosition = _startPosition;
            }
        }
    }
}
