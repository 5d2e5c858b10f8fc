/*
 * Shows and hides an animated sprite effect on a player. Initialize reports any inspector
 * reference that was left empty. Display turns the renderer and Animator on or off together,
 * ChangeAlpha maps a 0–100 amount to opacity, and Parent attaches the effect one unit above a
 * given transform.
 */
using UnityEngine;
using SYBEVAN;

namespace Source.Game.VisualEffects.Player
{
    public sealed class FlameEffect : SYBEVANBehaviour
    {
        private const int AnimationState = 0;
        /// <summary>
        /// Local offset applied in Parent, which places the effect one unit above the parent's
        /// origin.
        /// </summary>
        private static readonly Vector3 EffectOffset = new Vector3(0.0f, 1.0f, 0.0f);

        #region Fields
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private Animator _animator;
        #endregion Fields

        public void Initialize()
        {
            if (_renderer == null)
            {
                LogError("SpriteRenderer has not been hooked up in the inspector!");
            }

            if (_animator == null)
            {
                LogError("Animator has not been hooked up in the inspector!");
            }
        }

        public void Dispose()
        {

        }

        public void Display(bool show)
        {
            // Both references are required, and if either is missing Display does nothing,
            // matching the errors Initialize logs.
            if (_renderer != null && _animator != null)
            {
                // Acting only on a change of state keeps repeated show calls from restarting the
                // animation, and each new showing picks a random horizontal flip, mirrored about
                // half the time.
                if (show && !_renderer.enabled)
                {
                    _renderer.flipX = Random.value > 0.5f;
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
                // The amount is read as a percentage: 100 gives full opacity and 25 gives 0.25.
                _renderer.SetAlpha(currentAmount / 100.0f);
            }
        }

        public void Parent(Transform transform)
        {
            // A null parent is ignored rather than detaching the effect.
            if (transform != null && _transform != null)
            {
                _transform.SetParent(transform);
                _transform.localPosition = EffectOffset;
            }
        }
    }
}
