/*
 * Shows a direction arrow that follows the movement joystick. Joystick value events feed
 * SetPosition, and releasing the stick sends a zero input. RefreshVisibility draws the arrow only
 * when the input is outside the dead zone and SetActive has allowed it.
 */
using Source.Game.InputDevices;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class MoveRing : SYBEVAN.SYBEVANBehaviour
    {
        [SerializeField]
        private SpriteRenderer _arrow;

        [SerializeField]
        private float DeadZone = 0.2f;
        [SerializeField]
        private float RingMaxRadius = 1.25f;
        [SerializeField]
        private float RingSmoothingFactor = 0.5f;

        private Animator _animator;
        private Joystick _joystick;
        private bool _inUse = false;
        /// <summary>
        /// Starts false, so the arrow stays hidden until SetActive(true) is called.
        /// </summary>
        private bool _isVisible;

        #region Initialization

        protected override void Awake()
        {
            base.Awake();
            RefreshVisibility();
        }

        public void SetJoystick(Joystick moveStick)
        {
            _joystick = moveStick;

            if (_joystick != null)
            {
                _joystick.ValueChanged += OnMoveJoystickChanged;
                _joystick.InputTouchUp += OnMoveJoystickReleased;
            }
        }

        #endregion Initialization

        private void OnMoveJoystickReleased()
        {
            SetPosition(Vector3.zero);
        }

        private void OnMoveJoystickChanged(Vector3 joystickValue)
        {
            SetPosition(joystickValue);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_joystick != null)
            {
                _joystick.ValueChanged -= OnMoveJoystickChanged;
                _joystick.InputTouchUp -= OnMoveJoystickReleased;
            }
        }

        public void SetPosition(Vector2 input)
        {
            if (_arrow == null)
            {
                return;
            }

            // Inside the dead zone the arrow keeps its last position and is only hidden.
            if (input.magnitude < DeadZone)
            {
                _inUse = false;
            }
            else
            {
                _inUse = true;
                // Input is clamped to length 1 and then scaled to the ring. With radius 1.25,
                // (0.6, 0.8) gives (0.75, 1.0), and (1.2, 1.6) is clamped to the same point.
                var position = RingMaxRadius * Vector2.ClampMagnitude(input, 1.0f);
                // With a factor of 0.5, the arrow moves halfway from its current position toward
                // the target on each event.
                _arrow.transform.localPosition = Vector3.Lerp(_arrow.transform.localPosition, position, RingSmoothingFactor);
            }

            RefreshVisibility();
        }

        public void SetActive(bool newActive)
        {
            _isVisible = newActive;
            RefreshVisibility();
        }

        private void RefreshVisibility()
        {
            if (_arrow != null)
            {
                _arrow.enabled = _inUse && _isVisible;
            }
        }
    }
}
