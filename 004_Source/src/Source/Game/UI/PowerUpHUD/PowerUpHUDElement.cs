/*
 * Runs one HUD element through a cycle: Inactive, ActiveOrActivating, Deactivating and back to
 * Inactive. StartActivate and StartDeactivate set the state, a countdown and the animator
 * triggers. Update lowers the countdown each frame, writes the remaining time or an infinity
 * sprite into the counter text, and moves to the next state when time runs out. Reaching Inactive
 * raises ElementDeactivated, which PowerUpHUD uses to uncount the element.
 */
using SYBEVAN;
using SYBEVAN.Utility;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.PowerUpHUD
{
    public class PowerUpHUDElement : SYBEVANBehaviour
    {
        public enum State
        {
            Invalid = -1,
            Inactive,
            ActiveOrActivating,
            Deactivating,
            Num
        }

        public delegate void ElementDeactivatedHandler(PowerUpHUDElement deactivatedElement);
        public event ElementDeactivatedHandler ElementDeactivated;

        public State CurrentState { get { return _currentState; } }

        /// <summary>
        /// Trigger names are hashed once and shared by all instances.
        /// </summary>
        private static readonly int ActivateTriggerParam = Animator.StringToHash("Activate");
        private static readonly int DeactivatePositiveTriggerParam = Animator.StringToHash("DeactivatePositive");
        private static readonly int DeactivateNegativeTriggerParam = Animator.StringToHash("DeactivateNegative");

        /// <summary>
        /// Holds the seconds left in the current state: the power-up duration while active, and the
        /// deactivate animation time while deactivating.
        /// </summary>
        private float _timeRemainingInState;
        private bool _isInfinite;
        private State _currentState = State.Inactive;

        [SerializeField] private TextMeshProUGUI _counterText;
        [SerializeField] private Animator _animator;
        [SerializeField] private float _deactivateAnimationTime = 1.0f;

        protected override void Awake()
        {
            base.Awake();

            _currentState = State.Inactive;

            if (_counterText == null)
            {
                _logger.LogError("Counter text is not linked in the inspector.");
            }

            if (_animator == null)
            {
                _logger.LogError("Animator is not linked in the inspector.");
            }
        }

        private void Update()
        {
            if (_currentState == State.Inactive)
            {
                return;
            }

            _timeRemainingInState -= Time.deltaTime;

            if (_currentState == State.ActiveOrActivating)
            {
                if (_isInfinite)
                {
                    _counterText.text = "<sprite name=\"EmojiInfinity\" tint=1>";
                }
                else
                {
                    // Truncates toward zero and clamps negatives, so 12.7 s shows as 12 seconds
                    // and -0.2 shows as 0.
                    _counterText.text = LUTUtility.GetMinuteAndSecondsString((int)Mathf.Max(_timeRemainingInState, 0.0f));
                }
            }

            // An infinite element never leaves the active state on its own; its timer only matters
            // once it is deactivating.
            if (_timeRemainingInState <= 0.001f && (!_isInfinite || _currentState == State.Deactivating))
            {
                // The next state wraps modulo Num (3): Active 1 becomes 2, and Deactivating 2
                // becomes 3 % 3 = 0, which is Inactive.
                State nextState = (State)(((int)_currentState + 1) % (int)State.Num);
                if (nextState == State.Deactivating)
                {
                    // Expiry goes through StartDeactivate so the negative trigger fires and the
                    // timer is reset to the animation time.
                    StartDeactivate(PowerUpDeactivationReason.Expired);
                }
                else
                {
                    _currentState = nextState;
                    if (nextState == State.Inactive)
                    {
                        // The event is raised after the state is set, so handlers observe
                        // Inactive.
                        ElementDeactivated?.Invoke(this);
                    }
                }
            }
        }

        public void StartActivate(float duration, bool isInfinite)
        {
            // A repeated activation is ignored and keeps the old timer. From Deactivating,
            // activation restarts without raising ElementDeactivated.
            if (_currentState == State.ActiveOrActivating)
            {
                return;
            }

            // Clearing pending deactivate triggers stops a queued deactivation animation from
            // playing after the activate one.
            _animator.ResetTrigger(DeactivateNegativeTriggerParam);
            _animator.ResetTrigger(DeactivatePositiveTriggerParam);
            _animator.SetTrigger(ActivateTriggerParam);

            _currentState = State.ActiveOrActivating;
            _isInfinite = isInfinite;
            _timeRemainingInState = duration;
        }

        public void StartDeactivate(PowerUpDeactivationReason deactivationReason)
        {
            // Only the first reason plays its animation; later calls while deactivating are
            // ignored.
            if (_currentState == State.Inactive || _currentState == State.Deactivating)
            {
                return;
            }

            _currentState = State.Deactivating;
            _timeRemainingInState = _deactivateAnimationTime;

            switch (deactivationReason)
            {
                case PowerUpDeactivationReason.Success:
                {
                    _animator.ResetTrigger(ActivateTriggerParam);
                    _animator.ResetTrigger(DeactivateNegativeTriggerParam);
                    _animator.SetTrigger(DeactivatePositiveTriggerParam);
                    break;
                }
                case PowerUpDeactivationReason.Expired:
                case PowerUpDeactivationReason.Fail:
                case PowerUpDeactivationReason.Death:
                {
                    _animator.ResetTrigger(ActivateTriggerParam);
                    _animator.ResetTrigger(DeactivatePositiveTriggerParam);
                    _animator.SetTrigger(DeactivateNegativeTriggerParam);
                    break;
                }
                default:
                {
                    // State and timer were already set above, so an unknown reason still
                    // deactivates after the animation time, just without a trigger.
                    LogError($"{nameof(deactivationReason)} is out of range! Value: {deactivationReason}");
                    break;
                }
            }
        }
    }
}
