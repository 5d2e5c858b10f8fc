using System.Collections;
using SYBEVAN;
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    public class FragmentTrail : BaseProjectileTrail
    {
        #region Private Fields

        /// <summary>
        ///     Reference to original start color to reset trails.
        /// </summary>
        private Color _originalStartColor;

        /// <summary>
        ///     Reference to original end color to reset trails.
        /// </summary>
        private Color _originalEndColor;

        /// <summary>
        ///     Reference to flak's trail fade routine.
        /// </summary>
        private SYBEVANCoroutine _flakTrailRoutine = null;

        /// <summary>
        ///     A trailing trail reference for each flak.
        /// </summary>
        [SerializeField]
        private TrailRenderer _trailRenderer;

        /// <summary>
        ///     Flag for fading the trail, if that is even necessary.
        /// </summary>
        private bool _fading;
        #endregion


        #region Unity Lifecycle

        /// <summary>
        ///     Handle component tooling.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (_trailRenderer != null)
            {
                _originalStartColor = _trailRenderer.startColor;
                _originalEndColor = _trailRenderer.endColor;
            }
            else
            {
                base.LogError("Trail renderer reference not set! GameObject: {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_flakTrailRoutine != null)
            {
                _flakTrailRoutine.Stop();
            }

            _flakTrailRoutine = null;
        }

        private void OnDisable()
        {
            // Deactivation stops the fade routine before it can clear the flag.
            _fading = false;
        }

        #endregion

        #region Protected Methods
        protected override void ClearTrailImplementation()
        {
            // A running fade is stopped before a new one starts, so two coroutines never write the
            // color at once.
            if (_flakTrailRoutine != null &&
                _flakTrailRoutine.IsRunning)
            {
                _flakTrailRoutine.Stop();
            }

            // Coroutines cannot start on an inactive object, so the trail is not faded if it is
            // cleared while inactive.
            if (gameObject.activeInHierarchy)
            {
                _flakTrailRoutine = SYBEVANStartCoroutine(FadeTrailRoutine());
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
            // Requests made during a fade are ignored; the enable path restores the colors
            // captured in Awake.
            if (!_fading &&
                _trailRenderer != null)
            {
                _trailRenderer.enabled = enable;

                if (enable)
                {
                    _trailRenderer.startColor = _originalStartColor;
                    _trailRenderer.endColor = _originalEndColor;
                }
            }
        }

        protected override void UpdateTrailImplementation()
        {
        }
        #endregion


        #region Protected Methods

        /// <summary>
        ///     Fades the flack's trail.
        /// </summary>
        /// <returns>Iteration structure.</returns>
        protected IEnumerator FadeTrailRoutine()
        {
            // Reference to current color for lerping.
            Color currentColor = _trailRenderer.startColor;
            // The fade lerps from the alpha at the start of the fade rather than from 1, over 0.3
            // s.
            float currentAlpha = _trailRenderer.startColor.a;
            float fadeTime = 0f;
            _fading = true;
            while (currentColor.a > 0)
            {
                // BUG WATCH: Bug of gradient color alpha in lieu of pass in modification. Set the start color instead
                // of the gradient.
                currentColor.a = Mathf.Lerp(currentAlpha, 0f, fadeTime / 0.3f);
                _trailRenderer.startColor = currentColor;
                fadeTime += Time.deltaTime;
                yield return null;
            }
            // _fading is cleared before the disable call, so the call is not ignored.
            _fading = false;

            // Disable the trail for good measure.
            SetTrailStateImplementation(false);
        }

        #endregion
    }
}
