/*
 * Implements a toggle switch whose visuals are entirely driven by an Animator. Each pointer press
 * flips IsToggled and fires the ToggleOn or ToggleOff trigger. SetInteractable gates presses and
 * mirrors the flag to the animator's IsInteractable bool. Awake logs an error if the animator's
 * starting bool disagrees with the code's default of true.
 */
using SYBEVAN;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.CustomGames
{
    [RequireComponent(typeof(Graphic))]
    public sealed class ToggleButton : SYBEVANBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private Animator _animator = null;

        private static readonly int IsInteractableParam = Animator.StringToHash("IsInteractable");
        private static readonly int ToggleOnParam = Animator.StringToHash("ToggleOn");
        private static readonly int ToggleOffParam = Animator.StringToHash("ToggleOff");

        /// <summary>
        /// Starts on, so the first accepted press turns it off and fires ToggleOff.
        /// </summary>
        private bool _isToggled = true;
        private bool _isInteractable = true;

        public bool IsToggled => _isToggled;

        protected sealed override void Awake()
        {
            base.Awake();
            if (_animator != null)
            {
                // Both sides start out expecting interactable = true. A mismatch means the
                // animator's default state would show the wrong look.
                if (_animator.GetBool(IsInteractableParam) != _isInteractable)
                {
                    LogError($"Default {nameof(_isInteractable)} value does not match animator's!");
                }
            }
            else
            {
                LogError($"{nameof(_animator)} is not set in the inspector!");
            }
        }

        protected sealed override void OnDestroy()
        {
            _animator = null;
        }

        public void SetInteractable(bool isInteractable)
        {
            _isInteractable = isInteractable;

            // The animator is written only while it is active and enabled. The field is still
            // updated, and it is the field that OnPointerDown checks.
            if (_animator.isActiveAndEnabled)
            {
                _animator.SetBool(IsInteractableParam, _isInteractable);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Presses are ignored while not interactable, so neither the state nor the animator
            // changes.
            if (!_isInteractable)
            {
                return;
            }

            _isToggled = !_isToggled;
            // A trigger is used, not a bool, so each press plays one transition. For example, on →
            // press → _isToggled false → ToggleOff.
            _animator.SetTrigger(_isToggled ? ToggleOnParam : ToggleOffParam);
        }
    }
}
