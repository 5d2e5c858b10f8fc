/*
 * Pooled floating damage text. ShowDamage starts a coroutine that moves the object along the
 * injected Vector2 tween from start to end, shrinking and fading the text on the way, then returns
 * the object to its pool. Bigger hits stay on screen longer.
 */
using System.Collections;
using Source.Core.Tweens;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.DamageNumbers
{
    public sealed class DamageNumber : MonoPoolable, IInitialize
    {
        private const float StartScale = 1.5f;
        private const float EndScale = 1.0f;
        /// <summary>
        /// Damage below 50 uses LowTweenTime, below 100 uses MidTweenTime, and anything else uses
        /// MaxTweenTime; 75 damage, for example, lasts 1.0 second.
        /// </summary>
        private const int LowDamage = 50;
        private const int MidDamage = 100;

        private const float LowTweenTime = 0.75f;
        private const float MidTweenTime = 1.0f;
        private const float MaxTweenTime = 1.25f;

        [Inject]
        public ITween<Vector2> Tweener
        {
            get => _tweener;
            set => _tweener = value;
        }

        private ITween<Vector2> _tweener;
        private Vector3 _scale;
        private float _tweenTime;
        private Color _cachedColor;
        [SerializeField] private TextMeshPro _textMeshProObject;

        public void Initialize()
        {
            if (_tweener == null)
            {
                _logger.LogError("Tweener object is null.");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_tweener != null && _tweener.State == TweenState.Running)
            {
                _tweener.Stop();
            }

            _tweener = null;
        }
        
        public void ShowDamage(Vector2 start, Vector2 end, int damage, Color color)
        {
            // Scale starts at 1.5 on x and y, while z stays at 1.
            _scale.x = StartScale;
            _scale.y = StartScale;
            _scale.z = EndScale;

            StartCoroutine(DamageTakenRoutine(start, end, damage, color));
        }

        private IEnumerator DamageTakenRoutine(Vector2 start, Vector2 end, int damage, Color color)
        {
            // Without a tweener or text component, nothing is shown.
            if (_tweener != null && _textMeshProObject != null)
            {
                _textMeshProObject.enabled = true;
                _textMeshProObject.text = damage.ToString();

                if (damage < LowDamage)
                {
                    _tweenTime = LowTweenTime;
                }
                else if (damage < MidDamage)
                {
                    _tweenTime = MidTweenTime;
                }
                else
                {
                    _tweenTime = MaxTweenTime;
                }

                _tweener.Start(start, end, EasingTypes.CubicIn, _tweenTime);

                float currentTimer = 0f;

                while (_tweener.State == TweenState.Running)
                {
                    // progress runs from 0 toward 1 over _tweenTime. With the factor of 3, the
                    // scale reaches 1 at about progress 0.17, which is 0.125 seconds into a
                    // 0.75-second tween, while alpha falls linearly toward 0.
                    float progress = currentTimer / _tweenTime;
                    // Ensure text does not exceed upper limit but also scale does not go below 1
                    float scaleSize = Mathf.Max(EndScale, StartScale - (progress * 3f));
                    transform.position = _tweener.Value;
                    // The scale applied here is the one computed on the previous pass, so the
                    // first frame shows the full start scale.
                    transform.localScale = _scale;
                    _cachedColor = color;
                    _cachedColor.a = 1f - progress;
                    _scale.x = scaleSize;
                    _scale.y = scaleSize;
                    _textMeshProObject.color = _cachedColor;
                    currentTimer += Time.deltaTime;
                    // The tween is advanced by hand each frame, and the loop ends once the tween
                    // leaves the Running state.
                    _tweener.Update(false);

                    yield return null;
                }

                // Hide number
                _cachedColor.a = 0f;
                _textMeshProObject.color = _cachedColor;

                Release();
                _textMeshProObject.enabled = false;
            }
        }
    }
}
