/*
 * A dialog that starts fully transparent and, when Display is called, fades its canvas group in or
 * out over 0.3 seconds with a cubic-out ease.
 */
using Source.Core.Tweens;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Reconnect
{
    public sealed class ReconnectDialog : AnimateUIElement
    {
        private const float AlphaDuration = 0.3f;

        protected override void Awake()
        {
            base.Awake();

            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 0.0f;
            }
        }

        public void Display(bool active)
        {
            if (active)
            {
                Alpha(0.0f, 1.0f, AlphaDuration, EasingTypes.CubicOut);
            }
            else
            {
                Alpha(1.0f, 0.0f, AlphaDuration, EasingTypes.CubicOut);
            }
        }
    }
}
