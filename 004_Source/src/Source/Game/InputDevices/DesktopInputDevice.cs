/*
 * Turns keyboard and mouse input into per-frame pawn commands and a facing angle for the local
 * player. Key states from the user's desktop bindings are gated by whether the pawn can be
 * controlled, then handed to the shared FireEngine, which fills PlayerInputState in a fixed order.
 * Mouse motion is summed into a virtual cursor. That cursor drives both the aim direction,
 * measured from the player's screen position, and an on-screen reticle. Initialize must run before
 * use: it hides the reticle, confines the cursor, subscribes to the pause, sensitivity, UI state
 * and pawn-creation signals, and seeds the cursor. Dispose removes those subscriptions.
 */
using NorviRio.Core;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;
using Source.Core.Connectivity;
using Source.Core.Util;
using Source.Game.Cameras;
using Source.Game.Menus;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Game.InputDevices
{
    public class DesktopInputDevice : IInputDevice, IInitialize
    {
        [Inject] protected FireEngine   FireEngine { get; set; }

        [Inject] protected ISBMLog          Logger              { get; set; }

        [Inject] protected GameplayInputSignal          GameplayInputSignal { get; set; }

        [Inject] protected ISceneCameras    SceneCameras        { get; set; }

        [Inject] protected ICameraController    CameraController    { get; set; }

        [Inject] protected MouseSensitivityChangedSignal    MouseSensitivityChangedSignal  { get; set; }

        [Inject] protected ApplicationPausedSignal          ApplicationPausedSignal { get; set; }

        [Inject] protected UserSettingsData         UserSettingsData { get; set; }

        [Inject] protected MenuVisibilityController MenuVisibilityController { get; set; }

        [Inject] protected MenuButtonPressedSignal MenuButtonPressedSignal { get; set; }

        [Inject] protected ActivateNavbarButtonSignal ActivateNavbarSignal { get; set; }

        [Inject] protected LocalPawnCreatedSignal LocalPawnCreatedSignal { get; set; }

        [Inject] protected GameplayUIStateChangeSignal StateChangeSignal { get; set; }

        [Inject] protected ActivateScoreboardSignal ActivateScoreboardSignal { get; set; }

        /// <summary>
        /// Set only by OnLocalPawnCreated. It is passed to FireEngine as it stands, which is null
        /// before a pawn has been created.
        /// </summary>
        protected PawnFacade    _localPlayer;

        protected GameplayUIState _gameplayUIState;

        protected Transform _reticle;

        protected GameObject    _reticleGameObject;

        protected Vector3   _localPlayerScreenPos;

        protected Vector3   _reticlePosition;

        /// <summary>
        /// Virtual cursor in screen pixels. It is built by adding each frame's mouse delta rather
        /// than by copying Input.mousePosition, so ResetMousePosition can line it up with the real
        /// pointer again.
        /// </summary>
        protected Vector3   _mousePosition;

        protected Vector3   _previousMousePosition;

        /// <summary>
        /// Unit screen-space vector from the player to the virtual cursor, read by
        /// ProcessLocalPlayerAngle.
        /// </summary>
        protected Vector3   _direction;

        /// <summary>
        /// Latch that limits the scoreboard signals to one fire per hold of the scoreboard key.
        /// </summary>
        private bool    _menuButtonEventFired;

        /// <summary>
        /// Last angle computed while the pawn was controllable. It stays unchanged otherwise and is
        /// what FireEngine.TickAngle receives.
        /// </summary>
        private float _lastFireAngle;

        /// <summary>
        /// The HUD, if given, is switched on at construction; the reticle is only stored here and
        /// is set up in Initialize.
        /// </summary>
        public DesktopInputDevice(Transform reticle, GameObject hud)
        {
            _reticle = reticle;

            if (hud != null)
                hud.SetActive(true);
        }

        public void Initialize()
        {
            if (_reticle != null)
            {
                _reticleGameObject = _reticle.gameObject;
                // The reticle stays hidden until ShowDeviceUI turns it on.
                _reticleGameObject.SetActive(false);
            }
            else
                Logger.LogError($"{nameof(_reticle)} not valid!");

            if (SceneCameras == null)
            {
                Logger.LogError($"{nameof(SceneCameras)} reference not valid!");
            }

            if (MouseSensitivityChangedSignal != null)
                MouseSensitivityChangedSignal.Event += OnMouseSensitivityChangedSignal;
            else
                Logger.LogError($"{nameof(MouseSensitivityChangedSignal)} reference not valid!");
            if (ApplicationPausedSignal != null)
                ApplicationPausedSignal.Event += OnApplicationPaused;
            else
                Logger.LogError($"{nameof(ApplicationPausedSignal)} reference not set!");

            StateChangeSignal?.Register(OnGameplayUIStateChanged);
            LocalPawnCreatedSignal?.Register(OnLocalPawnCreated);

            // Keeps the pointer inside the game window. The cursor is seeded right after, so the
            // first delta is zero.
            Cursor.lockState = CursorLockMode.Confined;
            ResetMousePosition();
        }

        public void Dispose()
        {
            // Shows the system cursor again, since ShowDeviceUI may have hidden it.
            Cursor.visible = true;

            if (ApplicationPausedSignal != null)
                ApplicationPausedSignal.Event -= OnApplicationPaused;

            if (MouseSensitivityChangedSignal != null)
                MouseSensitivityChangedSignal.Event -= OnMouseSensitivityChangedSignal;

            StateChangeSignal?.UnRegister(OnGameplayUIStateChanged);
            LocalPawnCreatedSignal?.UnRegister(OnLocalPawnCreated);
        }

        /// <summary>
        /// When canControlPawn is false every press reads false, but FireEngine is still ticked so
        /// the state is cleared and its edge tracking sees the releases. TickWeaponSwitch must run
        /// before TickFiring, because TickFiring overwrites the previous-press flags that the
        /// switch compares against. TickAiming runs first, so it reads the weapon choice from the
        /// previous frame.
        /// </summary>
        public void ProcessPawnInput(bool canControlPawn, ref PlayerInputState state)
        {
            bool firePressed = canControlPawn && UserSettingsData.ControllerSetttings.DesktopButtons.Fire.GetKey();
            bool fireSecondaryPressed = canControlPawn && UserSettingsData.ControllerSetttings.DesktopButtons.FireSecondary.GetKey();
            bool dodgePressed = canControlPawn && UserSettingsData.ControllerSetttings.DesktopButtons.Dodge.GetKey();
            bool usePerkPressed = canControlPawn && UserSettingsData.ControllerSetttings.DesktopButtons.UsePerk.GetKey();
            bool leftPressed = canControlPawn && UserSettingsData.ControllerSetttings.DesktopButtons.MoveLeft.GetKey();
            bool upPressed = canControlPawn && UserSettingsData.ControllerSetttings.DesktopButtons.MoveUp.GetKey();
            bool rightPressed = canControlPawn && UserSettingsData.ControllerSetttings.DesktopButtons.MoveRight.GetKey();
            bool downPressed = canControlPawn && UserSettingsData.ControllerSetttings.DesktopButtons.MoveDown.GetKey();
            // No desktop key cancels a shot, so a single-ammo weapon fires whenever its button is
            // released.
            bool cancelFireButtonPressed = false;

            FireEngine.TickMovement(_localPlayer, ref state, leftPressed, upPressed, rightPressed, downPressed);
            FireEngine.TickAiming(_localPlayer, ref state, firePressed, fireSecondaryPressed, cancelFireButtonPressed);
            FireEngine.TickWeaponSwitch(_localPlayer, ref state, firePressed, fireSecondaryPressed);
            FireEngine.TickFiring(_localPlayer, ref state, firePressed, fireSecondaryPressed, dodgePressed, cancelFireButtonPressed);
            FireEngine.TickSpecialCommands(_localPlayer, ref state, dodgePressed, usePerkPressed);
            FireEngine.TickAngle(ref state, _lastFireAngle);
        }

        public float ProcessLocalPlayerAngle(bool canControlPawn)
        {
            // The angle comes from the _direction left by the previous call; ProcessMousePosition
            // below then refreshes it for the next call.
            if (canControlPawn)
                _lastFireAngle = MathUtility.GetAngle(Vector2.up, _direction);

            if (canControlPawn)
                ProcessMousePosition(_localPlayer.Position);

            return _lastFireAngle;
        }

        public virtual void ShowDeviceUI(bool visible)
        {
            // Re-syncing the cursor keeps the reticle from jumping when the UI toggles. The system
            // cursor is shown exactly when the reticle is hidden.
            ResetMousePosition();

            Cursor.visible = !visible;
            _reticleGameObject.SetActive(visible);
        }

        public void ProcessNonPawnInput()
        {
            ProcessMenuButton();
        }

        protected virtual void ProcessMousePosition(Vector3 localPlayerPosition)
        {
            Vector3 mousePosition = Input.mousePosition;
            // Example: pointer at (500,300) on the last call and (510,295) now moves the virtual
            // cursor by (10,-5) from wherever it was.
            Vector3 dMouse = mousePosition - _previousMousePosition;
            _mousePosition.x += dMouse.x;
            _mousePosition.y += dMouse.y;
            _previousMousePosition = mousePosition;

            _localPlayerScreenPos = CameraController.Camera.WorldToScreenPoint(localPlayerPosition);

            // Both depths are zeroed so the direction is purely 2D. Example: player at (400,300)
            // and cursor at (400,500) give direction (0,1).
            _localPlayerScreenPos.z = _mousePosition.z = 0;
            _direction = (_mousePosition - _localPlayerScreenPos).normalized;

            // The reticle is placed through the UI camera, not the gameplay camera, then flattened
            // to z 0.
            _reticlePosition = SceneCameras.UICamera.ScreenToWorldPoint(_mousePosition);

            _reticlePosition.z = 0.0f;
            _reticle.position = _reticlePosition;
        }

        protected void ProcessMenuButton()
        {
            var desktopButtons = UserSettingsData.ControllerSetttings.DesktopButtons;

            // The branches are exclusive. While the scoreboard key is held, both signals fire true
            // once. When it is released, both fire false and the latch resets. The settings key is
            // checked only in a frame where the scoreboard key is neither held nor released.
            if (DesktopButtons.Scoreboard.GetKeyHeld())
            {
                if (!_menuButtonEventFired)
                {
                    ActivateScoreboardSignal.Fire(true);
                    MenuButtonPressedSignal.Fire(true);
                    _menuButtonEventFired = true;
                }
            }
            else if (DesktopButtons.Scoreboard.GetKeyUp())
            {
                MenuButtonPressedSignal.Fire(false);
                ActivateScoreboardSignal.Fire(false);
                _menuButtonEventFired = false;
            }
            else if (DesktopButtons.SettingsMenu.GetKeyDown())
            {
                ActivateNavbarSignal.Fire(PhoneMenuButtonType.Settings);
            }
        }

        protected void ResetMousePosition()
        {
            // Setting the real and virtual positions to the live pointer makes the next delta
            // start from zero and lines the cursor up with the pointer.
            _previousMousePosition = Input.mousePosition;
            _mousePosition = Input.mousePosition;
        }

        protected virtual void OnLocalPawnCreated(PawnFacade pawnFacade)
        {
            _localPlayer = pawnFacade;
        }

        /// <summary>
        /// Responds to any sensitivity change by re-syncing the cursor.
        /// </summary>
        private void OnMouseSensitivityChangedSignal(float horizontal, float vertical)
        {
            ResetMousePosition();
        }

        /// <summary>
        /// Only resuming re-syncs the cursor, which discards pointer movement from the paused
        /// period; pausing itself changes nothing.
        /// </summary>
        private void OnApplicationPaused(bool paused)
        {
            if (paused == false)
            {
                ResetMousePosition();
            }
        }

        protected virtual void OnGameplayUIStateChanged(GameplayUIState state)
        {
            _gameplayUIState = state;
        }
    }
}
