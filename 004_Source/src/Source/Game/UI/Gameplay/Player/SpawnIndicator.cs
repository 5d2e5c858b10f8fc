/*
 * Fades a spawn arrow in from transparent to the custom yellow using a colour tween. Show restarts
 * the tween. Tick, registered with the shared ticker in Awake, advances the tween and copies its
 * value to the arrow on each tick while it runs.
 */
using Source.Core.Tweens;
using Source.Core.Util;
using SYBEVAN.Tickers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class SpawnIndicator : SYBEVAN.SYBEVANBehaviour, ITickable
    {
        [SerializeField]
        private SpriteRenderer _arrow;
        [SerializeField]
        private CustomColors _customColours;

        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float _fadeDuration = 0.1f;
        [SerializeField]
        private EasingTypes _fadeEase = EasingTypes.CubicOut;

        private ITween<Color> _fadeTween;

        protected override void Awake()
        {
            base.Awake();

            _fadeTween = new ColorTweener();

            _ticker.Add(this);
        }

        public void Tick()
        {
            if (_fadeTween.State == TweenState.Running)
            {
                _fadeTween.Update(false);
                _arrow.color = _fadeTween.Value;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _ticker?.Remove(this);

            // Stops any fade still in progress before the tween reference is dropped.
            if (_fadeTween.State == TweenState.Running)
            {
                _fadeTween.Stop();
            }

            _fadeTween = null;
        }

        /// <summary>
        /// The tween starts even for Show(false), but the disabled renderer keeps the arrow
        /// invisible.
        /// </summary>
        public void Show(bool show = true)
        {
            _arrow.enabled = show;
            _arrow.color = Color.clear;
            _fadeTween.Start(Color.clear, _customColours.Yellow, _fadeEase, _fadeDuration);
        }
    }
}
