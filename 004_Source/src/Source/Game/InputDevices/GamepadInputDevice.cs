/*
 * Gamepad counterpart of the desktop device: it polls GamepadInput for sticks, triggers and
 * buttons, gates them by whether the pawn can be controlled, and feeds them through FireEngine in
 * the same order. The facing angle comes from AutoAimEngine when it locks on. Otherwise it follows
 * the right stick while the pawn is aiming, and failing both it keeps its last value. Initialize
 * must run first, to register for the local pawn and build the auto-aim settings.
 */
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Util;
using Source.Game.Objects.Pawns.Client;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Game.InputDevices
{
    public sealed class GamepadInputDevice : IInputDevice, IInitialize
    {
        [Inject] private LocalPawnCreatedSignal LocalPawnCreatedSignal { get; set; }

        [Inject] private GamepadInput GamepadInput { get; set; }

        [Inject] private FireEngine FireEngine { get; set; }

        [Inject] private AutoAimEngine AutoAimEngine { get; set; }

        [Inject] private MenuButtonPressedSignal MenuButtonPressedSignal { get; set; }

        [Inject] private ActivateNavbarButtonSignal ActivateNavbarSignal { get; set; }

        private PawnFacade   _localPlayer;

        private float  _lastFireAngle;

        private bool    _menuButtonEventFired;

        private AutoAimSettings _autoAimSettings;

        public void Initialize()
        {
            LocalPawnCreatedSignal.Register(OnLocalPawnCreated);

            // Spawn aim, auto-turn and auto-centre are on; auto-aim is off.
            _autoAimSettings = new AutoAimSettings
            {
                UseSpawnAim = true,
                UseAutoAim = false,
                UseAutoTurn = true,
                UseAutoCenter = true
            };
        }

        public void Dispose()
        {
            LocalPawnCreatedSignal?.UnRegister(OnLocalPawnCreated);
        }

        public void ProcessNonPawnInput()
        {
            ProcessMenuButton();
        }

        public void ProcessPawnInput(bool canControlPawn, ref PlayerInputState state)
        {
            // Any right-stick deflection counts as aiming. It is OR-ed with primary fire for
            // TickAiming only, so the stick alone never fires.
            bool aimPressed = canControlPawn && GamepadInput.Aim().sqrMagnitude > 0f;
            bool firePressed = canControlPawn && GamepadInput.FirePrimary();
            bool fireSecondaryPressed = canControlPawn && GamepadInput.FireSecondary();
            bool dodgePressed = canControlPawn && GamepadInput.Dodge();
            bool usePerkPressed = canControlPawn && GamepadInput.UsePerk();
            bool leftPressed = canControlPawn && GamepadInput.MoveLeft();
            bool upPressed = canControlPawn && GamepadInput.Jetpack();
            bool rightPressed = canControlPawn && GamepadInput.MoveRight();
            bool downPressed = canControlPawn && GamepadInput.MoveDown();
            bool cancelFireButtonPressed = false;

            FireEngine.TickMovement(_localPlayer, ref state, leftPressed, upPressed, rightPressed, downPressed);
            FireEngine.TickAiming(_localPlayer, ref state, firePressed || aimPressed, fireSecondaryPressed, cancelFireButtonPressed);
            FireEngine.TickWeaponSwitch(_localPlayer, ref state, firePressed, fireSecondaryPressed);
            // fireAllOneShotsOnPress makes single-ammo weapons fire while the trigger is held
            // instead of on release.
            FireEngine.TickFiring(_localPlayer, ref state, firePressed, fireSecondaryPressed, dodgePressed, cancelFireButtonPressed, fireAllOneShotsOnPress: true);
            FireEngine.TickSpecialCommands(_localPlayer, ref state, dodgePressed, usePerkPressed);
            FireEngine.TickAngle(ref state, _lastFireAngle);
        }

        public float ProcessLocalPlayerAngle(bool canControlPawn)
        {
            // Only the left and right movement flags reach the auto-aim engine.
            bool moveLeft = canControlPawn && GamepadInput.MoveLeft();
            bool moveRight = canControlPawn && GamepadInput.MoveRight();

            _lastFireAngle = CalculateGetAngle(moveLeft, moveRight);

            return _lastFireAngle;
        }

        /// <summary>
        /// Nothing to show or hide for a gamepad; the empty body meets the IInputDevice contract.
        /// </summary>
        public void ShowDeviceUI(bool visible)
        {
        }

        /// <summary>
        /// The previous angle is kept when there is no pawn, when auto-aim does not lock on and the
        /// pawn is not aiming, or when the stick is centred. IsAiming is the value
        /// FireEngine.TickAiming last set during ProcessPawnInput.
        /// </summary>
        private float CalculateGetAngle(bool moveLeft, bool moveRight)
        {
            float angle = _lastFireAngle;

            if (_localPlayer == null)
                return angle;

            bool isAutoAimed;
            float autoAimAngle;

            AutoAimEngine.TickAutoAim(_autoAimSettings, _localPlayer, _localPlayer.IsAiming, moveLeft, moveRight, out isAutoAimed, out autoAimAngle);

            if (isAutoAimed)
            {
                angle = autoAimAngle;
            }
            else if (_localPlayer.IsAiming)
            {
                var joystickVector = GamepadInput.Aim();

                if (joystickVector.sqrMagnitude > 0f)
                {
                    angle = MathUtility.GetAngle(Vector2.up, joystickVector.normalized);
                }
            }

            return angle;
        }

        /// <summary>
        /// Uses the same one-fire-per-hold latch as the desktop device, but only
        /// MenuButtonPressedSignal fires; ActivateScoreboardSignal is not used here.
        /// </summary>
        private void ProcessMenuButton()
        {
            if (GamepadInput.ScoreboardOpened())
            {
                if (!_menuButtonEventFired)
                {
                    MenuButtonPressedSignal.Fire(true);
                    _menuButtonEventFired = true;
                }
            }
            else if (GamepadInput.ScoreboardClosed())
            {
                MenuButtonPressedSignal.Fire(false);
                _menuButtonEventFired = false;
            }
            else if (GamepadInput.MenuSelect())
            {
                ActivateNavbarSignal.Fire(PhoneMenuButtonType.Settings);
            }
        }

        private void OnLocalPawnCreated(PawnFacade pawnFacade)
        {
            _localPlayer = pawnFacade;
        }
    }
}
