/*
 * Base for trails that cycle through texture frames, advancing a shared frame index over time
 * while _updateTrail is set.
 */
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    public abstract class MultiTexturedTrail : BaseProjectileTrail
    {
        public float AnimationSpeed = 1.0f;

        protected float _currentAnimationTime;

        protected int _frameCount;

        protected int _currentFrame;

        protected bool _fading;

        protected Vector2 _cachedVector;

        protected MaterialPropertyBlock _shaderPropertyBlock;

        protected override void Awake()
        {
            base.Awake();
            _shaderPropertyBlock = new MaterialPropertyBlock();
        }

        protected override void UpdateTrailImplementation()
        {
            if (_updateTrail)
            {
                 _currentAnimationTime += Time.deltaTime * AnimationSpeed;

                 if(_frameCount != 0)
                 {
                    // Frame is the rounded elapsed time times speed, wrapped by frame count. At
                    // speed 1 and 2.6 s with three frames, rounding gives 3, so the frame is 0.
                    // Zero frames would make the modulo throw, hence the guard.
                    _currentFrame = Mathf.RoundToInt(_currentAnimationTime) % _frameCount;
                 }
                 else
                 {
                    _currentFrame = 0;
                 }
            }
        }
    }
}
