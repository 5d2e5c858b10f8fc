/*
 * Plays a stun animation sprite on a player. Initialize logs any inspector reference left empty,
 * including the GameObject's name. Display enables the renderer and starts the Animator only on a
 * hidden-to-shown change, ChangeAlpha reads its amount as a percentage, and Parent attaches the
 * effect at its parent's origin.
 */
using UnityEngine;
using SYBEVAN;
using SYBEVAN.DependencyInjection;

namespace Source.Game.VisualEffects.Player
{
    public sealed class StunEffect : SYBEVANBehaviour
    {
        private const int AnimationState = 0;
        /// <summary>
        /// A zero offset, so Parent places the effect exactly on the parent's origin.
        /// </summary>
        private static readonly Vector3 EffectOffset = new Vector3(0.0f, 0.0f, 0.0f);

        #region Fields
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private Animator _animator;
        #endregion Fields

        public void Initialize()
        {
            if (_renderer == null)
            {
                LogError("SpriteRenderer has not been hooked up in the inspector! GameObject: {0}", name);
            }

            if (_animator == null)
            {
                LogError("Animator has not been hooked up in the inspector! GameObject: {0}", name);
            }
        }

        public void Dispose()
        {

        }

        public void Display(bool show)
        {
            // Nothing happens unless both the renderer and the Animator are assigned.
            if (_renderer != null && _animator != null)
            {
                // Checking the renderer's current state means a repeated show does not restart the
                // animation from its first frame.
                if (show && !_renderer.enabled)
                {
                    _renderer.enabled = true;
                    _animator.Play(AnimationState);
                }
                else if (!show && _renderer.enabled)
                {
                    _renderer.enabled = false;
                    _animator.StopPlayback();
                }
            }
        }

        public void ChangeAlpha(int currentAmount)
        {
            if (_renderer != null)
            {
                // For example, 40 sets alpha to 0.4.
                _renderer.SetAlpha(currentAmount / 100.0f);
            }
        }

        public void Parent(Transform parent)
        {
            // A null parent is ignored, so this never detaches the effect.
            if (parent != null && _transform != null)
            {
                _transform.SetParent(parent);
                _transform.localPosition = EffectOffset;
            }
        }
    }
}
