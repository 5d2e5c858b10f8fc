/*
 * Owns gamepad hardware access: it reads axes and buttons from any connected pad and compares them
 * with the deadzones and bindings in InputDeviceSettings. At construction it adds a gamepad UI
 * input module to the EventSystem, left disabled. VariableTick runs at the ConditionalRate and
 * swaps between that module and the standalone desktop module whenever the connection state flips,
 * raising GamepadConnected. The query methods are read each frame by the gamepad device, and
 * Dispose destroys the added module.
 */
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using Source.Core.ResourceServices;
using Source.Core.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Source.Game.InputDevices
{
    /// <summary>
    /// Handles hardware specific input checks.
    /// </summary>
    public sealed class GamepadInput : IVariableTickable
    {
        public delegate void GamepadConnectedHandler(bool connected);

        public event GamepadConnectedHandler GamepadConnected;

        private const string MapFileName = "ControllerMap.dat";

        /// <summary>
        /// Starts false, so the first tick that finds a pad counts as a change and raises the
        /// event.
        /// </summary>
        private bool    _connected;
        private ISBMLog _logger;
        private GamepadMappings     _gamepadMap;
        private EventSystem         _eventSystem;
        private StandaloneInputModule _desktopInputModule;
        private CarbonInput.CarbonInputModule _gamepadInputModule;
        private InputDeviceSettings _inputSettings;

        public GamepadInput(ISBMLog logger, EventSystem eventSystem, InputDeviceSettings inputDeviceSettings, IResourceService resourceService)
        {
            _connected = false;
            _logger = logger;
            _eventSystem = eventSystem;
            _inputSettings = inputDeviceSettings;

            if (_eventSystem != null)
            {
                _desktopInputModule = _eventSystem.GetComponent<StandaloneInputModule>();

                // The module is added rather than looked up, so each instance attaches its own; it
                // stays disabled until a pad connects.
                _gamepadInputModule = _eventSystem.gameObject.AddComponent<CarbonInput.CarbonInputModule>();
                _gamepadInputModule.InvertHorizontal = false;
                _gamepadInputModule.InvertVertical = false;

                _gamepadInputModule.enabled = _connected;
            }
            else
            {
                _logger.LogError($"{nameof(_eventSystem)} was not injected!");
            }

            if (_inputSettings != null)
            {
                _gamepadMap = _inputSettings.GamepadMappings;
            }
            else
            {
                // Without injected settings, the asset is loaded by path through the resource
                // service.
                _inputSettings = resourceService.GetAsset<InputDeviceSettings>("Settings/InputDeviceSettings");
                _gamepadMap = _inputSettings.GamepadMappings;
            }
        }

        public bool IsConnected
        {
            get { return _connected; }
        }

        /// <summary>
        /// Polls about once per second: with targetFrameRate 60 it ticks on frames 1, 61, 121; an
        /// uncapped rate (0 or below) or a rate of 1 ticks every frame.
        /// </summary>
        public bool ConditionalRate => Application.targetFrameRate <= 1 || (Time.frameCount % Application.targetFrameRate == 1);

        public void VariableTick()
        {
            bool connected = GamePad.AnyConnected();

            // XOR is true only when the state changes, so the event and the module swap happen
            // once per connect or disconnect, not on every poll.
            if (_connected ^ connected)
            {
                _connected = connected;

                GamepadConnected?.Invoke(_connected);
                // Exactly one of the two UI input modules is enabled at a time.
                _desktopInputModule.enabled = !_connected;
                _gamepadInputModule.enabled = _connected;
            }
        }

        public void Dispose()
        {
            Object.Destroy(_gamepadInputModule);
            _logger = null;
            _gamepadMap = null;
            _eventSystem = null;
            _inputSettings = null;
            _gamepadInputModule = null;
        }

        /// <summary>
        /// Thresholds are symmetric around zero. Example with a deadzone of 0.3: LX at -0.5 moves
        /// left, while LX at 0.2 moves neither left nor right.
        /// </summary>
        public bool MoveLeft()
        {
            return GamePad.GetAxis(CAxis.LX, PlayerIndex.Any) <= -_inputSettings.JoystickMovementDeadzone;
        }

        public bool MoveRight()
        {
            return GamePad.GetAxis(CAxis.LX, PlayerIndex.Any) >= _inputSettings.JoystickMovementDeadzone;
        }

        public bool MoveDown()
        {
            return GamePad.GetAxis(CAxis.LY, PlayerIndex.Any) <= -_inputSettings.JoystickMovementDeadzone;
        }

        /// <summary>
        /// Both fire inputs are trigger axes compared with their own deadzones, not on/off buttons.
        /// </summary>
        public bool FirePrimary()
        {
            return GamePad.GetAxis(_gamepadMap.GameInput.Fire, PlayerIndex.Any) >= _inputSettings.JoystickPrimaryFireDeadzone;
        }

        public bool FireSecondary()
        {
            return GamePad.GetAxis(_gamepadMap.GameInput.FireSecondary, PlayerIndex.Any) >= _inputSettings.JoystickSecondaryFireDeadzone;
        }

        public Vector2 Aim()
        {
            Vector2 result = GamePad.GetRightStick(PlayerIndex.Any);
            return result;
        }

        /// <summary>
        /// The jetpack is the upward half of the left stick, the opposite half from MoveDown.
        /// </summary>
        public bool Jetpack()
        {
            return GamePad.GetAxis(CAxis.LY, PlayerIndex.Any) >= _inputSettings.JoystickJetpackDeadzone;
        }

        /// <summary>
        /// Either the main or the alternate binding counts.
        /// </summary>
        public bool Dodge()
        {
            return GamePad.GetButton(_gamepadMap.GameInput.Dodge, PlayerIndex.Any) || GamePad.GetButton(_gamepadMap.GameInput.DodgeAlt, PlayerIndex.Any);
        }

        /// <summary>
        /// Opened and Closed read the same Scoreboard binding, through Button and Released on a
        /// fresh state snapshot. GamepadInputDevice uses them as a held/released pair.
        /// </summary>
        public bool ScoreboardOpened()
        {
            var state = GamePad.GetState(PlayerIndex.Any);
            return state.Button(_gamepadMap.GameInput.Scoreboard);
        }

        public bool ScoreboardClosed()
        {
            var state = GamePad.GetState(PlayerIndex.Any);
            return state.Released(_gamepadMap.GameInput.Scoreboard);
        }

        public bool MenuSelect()
        {
            var state = GamePad.GetState(PlayerIndex.Any);
            return state.Pressed(_gamepadMap.GameInput.MenuSelect);
        }

        public bool UsePerk()
        {
            return GamePad.GetButton(_gamepadMap.GameInput.UsePerk, PlayerIndex.Any) || GamePad.GetButton(_gamepadMap.GameInput.UsePerkAlt, PlayerIndex.Any);
        }

        /// <summary>
        /// Unlike the other queries, this reads the menu map, not the game map.
        /// </summary>
        public bool Accept()
        {
            var state = GamePad.GetState(PlayerIndex.Any);

            return state.Pressed(_gamepadMap.MenuInput.Accept);
        }
    }
}
