/*
 * Blinks an arrow on and off while it is shown, driven by the shared ticker. Show resets the blink
 * phase and makes the arrow transparent, and Tick then switches the alpha between 0 and 1.
 */
using Source.Core.Util;
using SYBEVAN.Tickers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class StuckIndicator : SYBEVAN.SYBEVANBehaviour, ITickable
    {
        [SerializeField]
        private SpriteRenderer _arrow;
        [SerializeField]
        private CustomColors _customColours;

        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float _fadeDuration = 0.1f;

        private float _runningTime;
        private bool _visible;
        private Color _color;

        protected override void Awake()
        {
            base.Awake();

            if (_customColours != null)
            {
                _color = _customColours.Yellow;
            }

            _ticker.Add(this);
        }

        protected override void OnDestroy()
        {
            _ticker?.Remove(this);

            base.OnDestroy();
        }

        public void Tick()
        {
            if (!_visible)
            {
                return;
            }

            // Forms a square wave with a period of twice _fadeDuration. With 0.1, a running time
            // of 0.05 gives 0.5 (hidden) and 0.15 gives 1.5 (shown); exactly 1.0 counts as hidden.
            var sin = _runningTime / _fadeDuration % 2.0f;
            var sinAdjustment = sin > 1.0f ? 1.0f : 0.0f;

            _color.a = sinAdjustment;

            _arrow.color = _color;

            // Time advances after drawing and uses scaled time, so the first tick after Show
            // always draws the arrow hidden.
            _runningTime += Time.deltaTime;
        }

        public void Show(bool show = true)
        {
            _color.a = 0.0f;
            _arrow.enabled = show;
            _arrow.color = _color;
            _visible = show;
            _runningTime = 0.0f;
        }
    }
}
