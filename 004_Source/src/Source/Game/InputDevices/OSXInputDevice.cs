/*
 * Moves a virtual cursor by raw mouse axis deltas, places the gameplay reticle there, and manages
 * cursor visibility and lock state around gameplay and menus. ProcessMousePosition scales the
 * Mouse X and Mouse Y axes by the user's sensitivity and clamps the result to the screen. It then
 * derives the aim direction from the local player's screen position and moves the reticle through
 * the UI camera. ShowDeviceUI and ShowMouseInMenus decide whether the reticle updates and whether
 * the cursor is locked, confined or free, based on visibility and whether the gameplay UI is in
 * the Spawned state.
 */
using System.Collections;
using SYBEVAN.DependencyInjection;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay;
using UnityEngine;

namespace Source.Game.InputDevices
{
    public sealed class OSXInputDevice : DesktopInputDevice
    {
        /// <summary>
        /// Supplies StartCoroutine for the delayed lock-state change in ShowDeviceUI.
        /// </summary>
        [Inject]
        private ICoroutine CoroutineService { get; set; }
        
        /// <summary>
        /// When false, ProcessMousePosition leaves the virtual cursor and the reticle untouched;
        /// set by ShowMouseInMenus.
        /// </summary>
        private bool _updateReticle;
        
        public OSXInputDevice(Transform reticle, GameObject hud) : base(reticle,hud)
        {
            _updateReticle = true;
        }
        
        protected override void ProcessMousePosition(Vector3 localPlayerPosition)
        {
            if (_localPlayer != null && _updateReticle)
            {
                Vector2 joystickVal = Vector2.zero;
                joystickVal.x = Input.GetAxis("Mouse X");
                joystickVal.y = Input.GetAxis("Mouse Y");

                // The position accumulates axis deltas instead of reading the hardware cursor, so
                // it keeps moving while the cursor is locked.
                _mousePosition.x += joystickVal.x * UserSettingsData.ControllerSetttings.MouseSensitivity;
                _mousePosition.y += joystickVal.y * UserSettingsData.ControllerSetttings.MouseSensitivity;

                // On a 1920-wide screen, x at 1910 plus a scaled delta of 25 gives 1935, which is
                // clamped to 1920.
                _mousePosition.x = Mathf.Clamp(_mousePosition.x, 0f, Screen.width);
                _mousePosition.y = Mathf.Clamp(_mousePosition.y, 0f, Screen.height);
                _previousMousePosition = _mousePosition;

                _localPlayerScreenPos = CameraController.Camera.WorldToScreenPoint(_localPlayer.Position);
                // Both z values are zeroed so the normalized direction lies in the screen plane.
                _localPlayerScreenPos.z = _mousePosition.z = 0f;

                 _direction = (_mousePosition - _localPlayerScreenPos).normalized;
                
                _reticlePosition = SceneCameras.UICamera.ScreenToWorldPoint(_mousePosition);
                _reticlePosition.z = 0f;

                _reticle.position = _reticlePosition;
            }

            //clamp the mousepoint after using it for calculations
            //We have seen inconsistencies between expected mouse position and reticle positon as the local player moves
            if (_mousePosition.x < 0f)
            {
                _mousePosition.x = 0f;
            }
            else if (_mousePosition.x > Screen.width)
            {
                _mousePosition.x = Screen.width;
            }

            if (_mousePosition.y < 0f)
            {
                _mousePosition.y = 0f;
            }
            else if (_mousePosition.y > Screen.height)
            {
                _mousePosition.y = Screen.height;
            }
        }

        public override void ShowDeviceUI(bool visible = true)
        {
            ResetMousePosition();
            ShowMouseInMenus(visible);

            //There is a bug with unity where the cursor will be in the lockstate most regardless of what state you tell it
            //this will get around by changing the cursor state to None then back to confined
            bool cursorLocked = visible && _gameplayUIState == GameplayUIState.Spawned;

            // A cursor that should be free and is not already confined is changed through a
            // coroutine; while gameplay is showing, the cursor is locked at once.
            if (!cursorLocked && Cursor.lockState != CursorLockMode.Confined)
            {
                CoroutineService.StartCoroutine(ChangeCursorModeRoutine());
            }
            else if (cursorLocked)
            {
                Cursor.lockState = CursorLockMode.Locked;
            }

            Cursor.visible = !cursorLocked;

            // The reticle shows only while the device UI is visible and the gameplay UI is
            // Spawned.
            _reticleGameObject.SetActive(visible && _gameplayUIState == GameplayUIState.Spawned);
        }

        /// <summary>
        /// Unlocks the cursor, waits two frames, then confines it to the window.
        /// </summary>
        private IEnumerator ChangeCursorModeRoutine()
        {
            Cursor.lockState = CursorLockMode.None;
            yield return null;
            yield return null;
            Cursor.lockState = CursorLockMode.Confined;
        }

        protected override void OnGameplayUIStateChanged(GameplayUIState state)
        {
            base.OnGameplayUIStateChanged(state);

            // Skipped while any menu is open, so a gameplay state change does not override the
            // menu's cursor setup.
            if (!MenuVisibilityController.IsAnyMenuOpen())
            {
                _reticleGameObject.SetActive(_gameplayUIState == GameplayUIState.Spawned);
                ShowDeviceUI(_gameplayUIState == GameplayUIState.Spawned);
            }
        }

        private void ShowMouseInMenus(bool visible)
        {
            _updateReticle = visible;
            // Outside the Spawned state, a visible request shows the cursor, frees it and then
            // confines it.
            if (visible && _gameplayUIState != GameplayUIState.Spawned)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                Cursor.lockState = CursorLockMode.Confined;
            }
        }

        protected override void OnLocalPawnCreated(PawnFacade pawnFacade)
        {
            base.OnLocalPawnCreated(pawnFacade);

            // Confines the cursor as soon as the local pawn exists.
            Cursor.lockState = CursorLockMode.Confined;
        }
    }
}
