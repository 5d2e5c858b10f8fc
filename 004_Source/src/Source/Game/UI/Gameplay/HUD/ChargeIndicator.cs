/*
 * Shows a weapon charge as a radial fill image. The ratio is either fed to an Animator or used to
 * tint the fill and background between a full colour and a recharge colour. The Animator is
 * fetched in Awake only when _useAnimator is set. Pressed and enabled states go to Animator bools
 * and do nothing without one or while inactive.
 */
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class ChargeIndicator : SYBEVANBehaviour
    {
        [SerializeField] private bool _useAnimator;
        [SerializeField] private Color _fullTint;
        [SerializeField] private Color _rechargeTint;
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Image _fillImage;

        private Animator _animator;

        /// <summary>
        /// Hashed once for the bool parameters; the Fill float is still set by name.
        /// </summary>
        private static readonly int PressedParam = Animator.StringToHash("Pressed");
        private static readonly int EnabledParam = Animator.StringToHash("Enabled");

        #region MonoBehaviour

        protected override void Awake()
        {
            if (_useAnimator) _animator = GetComponent<Animator>();
        }

        #endregion

        #region Actions

        public void SetFillAmount(float ratio)
        {
            if (_fillImage != null)
            {
                // Forces a radial filled type so that fillAmount has a visible effect.
                if (_fillImage.type != Image.Type.Filled)
                {
                    _fillImage.type = Image.Type.Filled;
                    _fillImage.fillMethod = Image.FillMethod.Radial360;
                }

                // Lerp with t = 1 returns ratio itself, so the fill jumps straight to the new
                // value. The clamp turns 1.3 into 1 and -0.2 into 0.
                float value = Mathf.Lerp(_fillImage.fillAmount, ratio, 1);
                _fillImage.fillAmount = Mathf.Clamp(value, 0, 1);
            }

            // Anything below 1 counts as recharging; for example, 0.99 uses the recharge tint.
            bool reloading = ratio < 1f;

            if (_useAnimator && _animator != null && isActiveAndEnabled)
            {
                _animator.SetFloat("Fill", ratio);
            }
            else
            {
                Color ammoTint = reloading ? _rechargeTint : _fullTint;
                SetColorKeepAlpha(_fillImage, ammoTint);
                SetColorKeepAlpha(_backgroundImage, ammoTint);
            }
        }

        /// <summary>
        /// True only when the fill is exactly 1, which SetFillAmount produces for any ratio of 1 or
        /// more.
        /// </summary>
        public bool IsFull()
        {
            return _fillImage.fillAmount == 1f;
        }

        public void SetPressed(bool value)
        {
            if (_animator != null && isActiveAndEnabled)
            {
                _animator.SetBool(PressedParam, value);
            }
        }

        public void SetEnabled(bool value)
        {
            if (_animator != null && isActiveAndEnabled)
            {
                _animator.SetBool(EnabledParam, value);
            }
        }

        private static void SetColorKeepAlpha(Image image, Color color)
        {
            if (image == null)
            {
                _logger.LogError("Image is null");
                return;
            }
            // Keeps the image's alpha so tinting doesn't override its transparency.
            var alpha = image.color.a;
            color.a = alpha;
            image.color = color;
        }

        #endregion
    }
}
