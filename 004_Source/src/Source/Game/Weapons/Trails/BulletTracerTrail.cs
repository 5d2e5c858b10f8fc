/*
 * Renders a bullet tracer as an animated sprite stretched along its local y axis by the travel
 * distance. DoTravel sets the stretch, and UpdateTrailImplementation swaps sprites using the
 * inherited frame index. ClearTrailImplementation fades the sprite, then resets scale, color and
 * animation state. While a fade runs, state changes are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    /// <summary>
    ///     Multi-textured effect used for streaking trails to aim carrier towards their target.
    /// </summary>
    public sealed class BulletTracerTrail : MultiTexturedTrail
    {
        private float _ratio;

        // Trail height is raw pixel dimensions
        private const float TrailHeight = 512f;
        // 1 / 64 = 0.015625 - 512 raw pixel height multiplied by SYBEVAN virtual units of 0.015625
        // to scale size relative to physics engine.
        private const float UnityUnits = 0.015625f;

        [SerializeField]
        private SpriteRenderer _spriteRenderer;

        [SerializeField]
        private List<Sprite> _trailSprites;

        protected override void Awake()
        {
            base.Awake();

            _frameCount = _trailSprites.Count;

            // Starts hidden with animation stopped until the trail is explicitly enabled.
            SetTrailState(false);
        }

        IEnumerator FadeRoutine()
        {
            _fading = true;
            Color currentColor = _spriteRenderer.color;
            float fadeTime = 0f;
            // Short stretches fade faster. A ratio below 1.5 fades over 0.3 s, and a capped ratio
            // of 1.5 fades over 0.75 s.
            float speed = (_ratio < 1.5f) ? 0.3f : 0.75f;
            while (currentColor.a > 0)
            {
                currentColor.a = Mathf.Lerp(1f, 0f, fadeTime / speed);
                _spriteRenderer.color = currentColor;
                fadeTime += Time.deltaTime;
                yield return null;
            }
            SetTrailState(false);
            ResetTrailImplementation();
        }

        protected override void ResetTrailImplementation()
        {
            SetTrailStateImplementation(false);

            if (_transform != null)
            {
                _transform.localScale = new Vector2(x: 1.0f, y: 0.0f);
            }

            _spriteRenderer.color = Color.white;
            _fading = false;
            _currentAnimationTime = 0.0f;
            _currentFrame = 0;
        }

        protected override void ClearTrailImplementation()
        {
            // StartCoroutine cannot run on an inactive object, so an inactive tracer skips the
            // fade entirely.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(FadeRoutine());
            }
        }

        protected override void UpdateTrailImplementation()
        {
            base.UpdateTrailImplementation();

            if (!ReferenceEquals(_spriteRenderer, null) && 
                !ReferenceEquals(_trailSprites, null) &&
                _trailSprites.Count > 0)
            {
                _spriteRenderer.sprite = _trailSprites[_currentFrame];
            }
        }

        protected override void SetTrailStateImplementation(bool enable)
        {
              // Guarded by _fading, so calls made during the fade cannot re-enable or hide the
              // sprite mid-fade.
              if (!_fading)
              {
                if (enable && _transform != null)
                {
                    // Enabling collapses the y scale to zero, so nothing shows until DoTravel
                    // stretches it.
                    _transform.localScale = new Vector2(x: 1.0f, y: 0.0f);
                }

                if (_spriteRenderer != null)
                { 
                    _spriteRenderer.enabled = enable;
                }

                _updateTrail = enable;
              }
        }

        protected override void DoTravel(float distance, Transform destination, Vector2 destinationPoint)
        {
            // Eight units of distance map to a scale of 1. Distance 6 gives 0.75, and distance 20
            // gives 2.5, which is clamped to 1.5.
            _ratio = distance / 8f;

            if (_ratio > 1.5f) { _ratio = 1.5f; }

            if (!ReferenceEquals(_transform, null))
            {
                _cachedVector.x = 1f;
                _cachedVector.y = _ratio;
                _transform.localScale = _cachedVector;
            }
        }
    }
}
