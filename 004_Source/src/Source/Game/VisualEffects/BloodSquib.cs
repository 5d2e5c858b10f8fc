/*
 * A pooled blood-spurt effect. Burst sets the Play trigger and starts a coroutine that checks
 * every frame until the base layer reaches the Finish state, then raises BloodBurstComplete with
 * this instance. A second Burst while that coroutine runs sets the trigger again but starts no
 * second one, so a single completion event covers both.
 */
using System.Collections;
using SYBEVAN;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.VisualEffects
{
    public sealed class BloodSquib: MonoPoolable
    {
        private static readonly int PlayHash = Animator.StringToHash("Play");
        private static readonly int FinishStateHash = Animator.StringToHash("Base Layer.Finish");

        #region Serialized Fields

        [SerializeField] private Animator _animator;
        [SerializeField] private SpriteRenderer _bloodSpurtRenderer;
        #endregion // Serialized Fields

        private SYBEVANCoroutine _burstRoutine;
        public event BloodBurtAnimationComplete BloodBurstComplete;

        public void Burst()
        {
            if(_animator != null)
            {
                _animator.SetTrigger(PlayHash);
                if(_burstRoutine == null || !_burstRoutine.IsRunning)
                {
                    _burstRoutine = SYBEVANStartCoroutine(BloodBurstAnimationRoutine());
                }
            }
        }

        private IEnumerator BloodBurstAnimationRoutine()
        {
            if (_animator != null)
            {
                // The match is on the full path hash, so the state must be named Finish in Base
                // Layer; until it is reached the coroutine keeps waiting.
                while (_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != FinishStateHash)
                {
                    yield return null;
                }
                BloodBurtAnimationComplete cachedEvent = BloodBurstComplete;
                cachedEvent?.Invoke(this);
            }
        }

        /// <summary>
        /// Only the alpha changes; the sprite's RGB tint is kept.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            if (_bloodSpurtRenderer != null)
            {
                Color color = _bloodSpurtRenderer.color;
                color.a = alpha;
                _bloodSpurtRenderer.color = color;
            }
        }
    }
}
