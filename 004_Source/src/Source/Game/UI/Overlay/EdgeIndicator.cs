/*
 * Drives a pooled on-screen marker with two sprite renderers: a rotating image turned to an angle
 * and a fixed device image kept upright in world space. UpdateIndicator positions the marker and
 * converts a radian angle into the rotating image's z rotation. Blink pulses the rotating image's
 * alpha over a coroutine, and FadeOut fades the device image to transparent over about three
 * seconds. Either routine restarts if triggered while running and does nothing while the object is
 * inactive. Release stops both routines and resets rotation, scale, colors and visibility before
 * the object returns to the pool, and OnDestroy stops them as well.
 */
using System.Collections;
using SYBEVAN;
using Source.Core.Util;
using UnityEngine;
using Time = UnityEngine.Time;

using PoolableFactory = SYBEVAN.DependencyInjection.Factories.MonoPoolable;

namespace Source.Game.UI.Overlay
{
    public sealed class EdgeIndicator : PoolableFactory
    {
        #region Constants

        /// <summary>
        /// The blink phase grows by deltaTime / 0.1, i.e. 10 radians per second, so the 6π loop
        /// (about 18.85) runs for roughly 1.9 seconds, three sine periods.
        /// </summary>
        private const float BlinkTime = 0.1f;

        /// <summary>
        /// The fade parameter grows by deltaTime / 3, so it reaches 1 after about three seconds.
        /// </summary>
        private const float FadeOutTime = 3f;

        #endregion

        #region Fields

        /// <summary>
        /// Only the z component is ever written.
        /// </summary>
        private Vector3 _indicatorRotation;

        /// <summary>
        /// Kept so a new Blink can stop the previous one and Release can stop it.
        /// </summary>
        private SYBEVANCoroutine _blinkRoutine;

        private SYBEVANCoroutine _fadeRoutine;

        #endregion

        #region Serialized Fields

        [SerializeField]
        private SpriteRenderer _image;

        [SerializeField]
        private SpriteRenderer _deviceImage;

        #endregion

        #region Unity Methods

        protected override void Awake()
        {
            base.Awake();

            if (_image == null)
            {
                // Only logged; every use of the renderers is guarded, so the marker still runs
                // without them.
                LogError("Indicator image reference is not set {0}", name);
            }

            if (_deviceImage == null)
            {
                LogError("Device image reference is not set {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Cleanup
            if (_blinkRoutine != null && _blinkRoutine.IsRunning)
            {
                _blinkRoutine.Stop();
            }

            if (_fadeRoutine != null && _fadeRoutine.IsRunning)
            {
                _fadeRoutine.Stop();
            }

            _fadeRoutine = null;
            _blinkRoutine = null;
        }

        #endregion

        #region Public API

        public override void Create()
        {
            base.Create();
        }

        public override void Release()
        {
            base.Release();

            // Stop routines
            if (_blinkRoutine != null && _blinkRoutine.IsRunning)
            {
                _blinkRoutine.Stop();
            }

            if (_fadeRoutine != null && _fadeRoutine.IsRunning)
            {
                _fadeRoutine.Stop();
            }

            // Reset transform properties
            if (_transform != null)
            {
                _transform.localRotation = Quaternion.identity;
            }

            if (_deviceImage != null)
            {
                _deviceImage.color = Color.white;
            }

            _transform.localScale = Vector3.one;

            // Both images end hidden and white, so a reused indicator shows nothing until the
            // caller enables them again.
            ToggleRotatingImage(false);
            ToggleFixedImage(false);
            SetRotatingImageColor(Color.white);
        }

        public void ToggleRotatingImage(bool enable)
        {
            if (_image != null)
            {
                _image.enabled = enable;
            }
        }

        public void SetRotatingImageColor(Color color)
        {
            if (_image != null)
            {
                _image.color = color;
            }
        }

        public void SetFixedImage(Sprite sprite)
        {
            if (_deviceImage != null)
            {
                _deviceImage.sprite = sprite;
                // Resetting to opaque white undoes any alpha left by a finished or interrupted
                // fade.
                _deviceImage.color = Color.white;
            }
        }

        public void ToggleFixedImage(bool enable)
        {
            if (_deviceImage != null)
            {
                _deviceImage.enabled = enable;
            }
        }

        public void SetRotatingImage(Sprite sprite)
        {
            if (_image != null)
            {
                _image.sprite = sprite;
            }
        }

        public void Blink()
        {
            // Unity cannot start a coroutine on an inactive object, so the call is silently
            // ignored then.
            if (isActiveAndEnabled)
            {
                if (_blinkRoutine != null && _blinkRoutine.IsRunning)
                {
                    _blinkRoutine.Stop();
                }

                // Stopping the old routine first keeps two routines from writing the same color.
                _blinkRoutine = SYBEVANStartCoroutine(BlinkRoutine());
            }
        }

        public void FadeOut()
        {
            if (isActiveAndEnabled)
            {
                if (_fadeRoutine != null && _fadeRoutine.IsRunning)
                {
                    _fadeRoutine.Stop();
                }

                _fadeRoutine = SYBEVANStartCoroutine(FadeOutRoutine());
            }
        }

        public bool IsFading()
        {
            // Goes false once the fade finishes or is stopped, not only when it never started.
            return _fadeRoutine != null && _fadeRoutine.IsRunning;
        }

        public void UpdateIndicator(Vector2 position, float angle)
        {
            _transform.localPosition = position;

            // The angle is in radians; 0 gives -90 degrees and π/2 gives 0 degrees.
            _indicatorRotation.z = angle * Mathf.Rad2Deg - 90;

            Quaternion rotation = Quaternion.Euler(0f, 0f, _indicatorRotation.z);

            // ReferenceEquals bypasses Unity's overloaded equality, so this tests only for an
            // unassigned reference, not a destroyed object.
            if (!ReferenceEquals(_image, null))
            {
                _image.transform.localRotation = rotation;
            }

            // A world-space identity rotation keeps the device image upright whatever the parent's
            // rotation.
            _deviceImage.transform.rotation = Quaternion.identity;
        }

        #endregion

        #region Routines

        private IEnumerator BlinkRoutine()
        {
            if (_image != null)
            {
                // RGB is kept from the current color; only alpha changes.
                Color targetColor = _image.color;
                float Radians = 0f;

                while (Radians < 6 * Mathf.PI)
                {
                    // Alpha follows 0.7 times MathUtility.Sin of the phase shifted by 1 radian.
                    targetColor.a = MathUtility.Sin(Radians + 1f) * 0.7f;
                    _image.color = targetColor;

                    Radians += Time.deltaTime / BlinkTime;

                    yield return null;
                }

                // Runs only if the loop completes; a stopped blink leaves alpha mid-pulse until
                // Release resets the color to white.
                targetColor.a = 1f;
                _image.color = targetColor;
            }
        }

        private IEnumerator FadeOutRoutine()
        {
            if (_image != null && _deviceImage != null)
            {
                // Starts from opaque white rather than the device image's current color.
                Color targetColor = Color.white;
                float time = 0;

                // Mathf.Lerp clamps its parameter, so alpha hits exactly 0 once time reaches 1 and
                // the loop ends; at 60 frames per second that is about 180 frames.
                while (targetColor.a > 0)
                {
                    // Only the device image fades; the rotating image is checked but never changed
                    // here.
                    targetColor.a = Mathf.Lerp(1, 0, time);
                    _deviceImage.color = targetColor;

                    time += Time.deltaTime / FadeOutTime;

                    yield return null;
                }
            }
        }

        #endregion
    }
}
