/*
 * Turns the active input device's output into the local player's per-frame input, decides which
 * device is active, and decides whether the pawn can be controlled. Signals for pawn creation,
 * gameplay UI state, reconnecting and menu visibility each update one piece of state and then
 * recompute _canControlPawn, which both GetInput and Tick pass to the device. Gamepad connection
 * swaps the active device between the injected default device and the gamepad device. FTUE step
 * changes set six block flags, which GetInput masks out of the state the device writes into the
 * shared InputStateContainer. Initialize subscribes the handlers and Dispose removes the same
 * ones.
 */
using System;
using NorviRio.Core;
using NorviRio.Core.Input;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Game.Menus;
using Source.Game.Objects.Pawns;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay;

namespace Source.Game.InputDevices
{
    public sealed class InputController : IInitialize, IDisposable, IInputController, ITickable
    {
        /// <summary>
        /// The FTUE block flags start false, so nothing is masked until OnFTUEStepChanged sets them
        /// from a step's availability.
        /// </summary>
        private bool _ftueBlockHorizontalInput = false;
        private bool _ftueBlockVerticalInput = false;
        private bool _ftueBlockDodgeInput = false;
        private bool _ftueBlockWeaponSwitching = false;
        private bool _ftueBlockFiring = false;
        private bool _ftueBlockUltimate = false;
        /// <summary>
        /// True while the gamepad device is the active one; only OnGamepadConnected sets it.
        /// </summary>
        public bool IsGamepadConnected { get; private set; }

        [Inject] public ISBMLog Logger { get; set; }
        [Inject] public ReconnectingSignal ReconnectingSignal { get; set; }
        [Inject] public ReconnectedSignal ReconnectedSignal { get; set; }
        [Inject] public GamepadInput GamepadInput { get; set; }
        [Inject] public MenuVisibilityController MenuVisibilityController { get; set; }
        [Inject] public FTUEService FtueService { get; set; }
        [Inject] public FTUEStepChangedSignal FtueStepChangedSignal { get; set; }
        [Inject] public InputStateContainer InputStateContainer { get; set; }
        [Inject] private LocalPawnCreatedSignal LocalPawnCreatedSignal { get; set; }
        
        private GameplayUIState _gameplayUIState;
        private PawnFacade _localPlayer;
        private bool _reconnecting = false;
        
        /// <summary>
        /// Only RefreshDeviceUI recomputes this, and it is passed to each device call that handles
        /// pawn input or aim angle.
        /// </summary>
        private bool _canControlPawn = false;
        
        /// <summary>
        /// Starts as the default device and is swapped only by OnGamepadConnected; every per-frame
        /// device call goes to this one.
        /// </summary>
        private IInputDevice _activeInputDevice;
        private readonly IInputDevice _defaultInputDevice;
        private readonly GamepadInputDevice _gamepadInputDevice;

        [Inject] public GameplayUIStateChangeSignal GameplayUIStateChangeSignal { get; set; }

        private InputController(IInputDevice defaultInputDevice, GamepadInputDevice gamepadInputDevice)
        {
            _defaultInputDevice = defaultInputDevice;
            _gamepadInputDevice = gamepadInputDevice;
            _activeInputDevice = defaultInputDevice;
        }        
        
        public void Initialize()
        {
            LocalPawnCreatedSignal.Register(OnLocalPlayerCreated);
            GameplayUIStateChangeSignal.Register(OnGameplayUIStateChange);
            ReconnectingSignal.Register(OnReconnecting);
            ReconnectedSignal.Register(OnReconnected);
            
            FtueStepChangedSignal.Register(OnFTUEStepChanged);

            // The current connection state is applied before subscribing, so the active device is
            // correct even if a gamepad was already connected at startup.
            if (GamepadInput != null)
            {
                OnGamepadConnected(GamepadInput.IsConnected);
                GamepadInput.GamepadConnected += OnGamepadConnected;
            }
            else
            {
                Logger.LogError($"{nameof(GamepadInput)} not valid!");
            }

            if (MenuVisibilityController != null)
            {
                MenuVisibilityController.MenuVisibilityEvent += OnMenuVisibilityChanged;
            }
            else
            {
                Logger.LogError("_menuVisibilityController failed to be injected");
            }
            
           
            // If an FTUE is already running, the current step's pre-completion availability is
            // applied at once instead of waiting for the next step change.
            if (FtueService?.IsActive == true)
            {
                
                OnFTUEStepChanged(FtueService.CurrentStep, false);
            }
        }

        public void Dispose()
        {
            // Null-conditional unregistering lets Dispose run even if some signals were never
            // injected.
            LocalPawnCreatedSignal?.UnRegister(OnLocalPlayerCreated);
            GameplayUIStateChangeSignal?.UnRegister(OnGameplayUIStateChange);
            ReconnectingSignal?.UnRegister(OnReconnecting);
            ReconnectedSignal?.UnRegister(OnReconnected);
            FtueStepChangedSignal?.UnRegister(OnFTUEStepChanged);

            if (GamepadInput != null)
            {
                GamepadInput.GamepadConnected -= OnGamepadConnected;
            }
            
            if (MenuVisibilityController != null)
            {
                MenuVisibilityController.MenuVisibilityEvent -= OnMenuVisibilityChanged;
            }
        }
        
        /// <summary>
        /// The device writes into the shared container state through ref. The FTUE masks are then
        /// applied to the returned value, and pressing the ultimate during the airstrike step
        /// completes that step.
        /// </summary>
        public PlayerInputState GetInput()
        {
            _activeInputDevice.ProcessPawnInput(_canControlPawn, ref InputStateContainer.State);
            
            var input = InputStateContainer.State;

            // x &= !block clears a pressed input when its block flag is true and leaves it alone
            // otherwise: MoveRight true with _ftueBlockHorizontalInput true gives false, and with
            // the flag false it stays true.
            input.MoveRight &= !_ftueBlockHorizontalInput;
            input.MoveUp &= !_ftueBlockVerticalInput;
            input.MoveLeft &= !_ftueBlockHorizontalInput;
            input.MoveDown &= !_ftueBlockVerticalInput;
            input.Dodge &= !_ftueBlockDodgeInput;
            input.UsePerk &= !_ftueBlockUltimate;
            input.Fire &= !_ftueBlockFiring;
            // A blocked weapon switch keeps the primary weapon.
            input.IsSecondary &= !_ftueBlockWeaponSwitching;

            // This check runs after the masks, so an ultimate press blocked by the current step
            // cannot complete it.
            if (FtueService?.IsActive == true && input.UsePerk && FtueService.CurrentStepIndex == FTUEStepIndex.TriggerAirstrikeStep)
            {
                FtueService.CompleteStep();
            }

            return input;
        }

        public void Tick()
        {
            // No aim angle or non-pawn input is processed while the round-over UI is shown.
            if (_gameplayUIState != GameplayUIState.RoundOver)
            {
                // The device is asked for the angle even before a local pawn exists; the result is
                // only assigned once one does.
                var angle = _activeInputDevice.ProcessLocalPlayerAngle(_canControlPawn);

                if (_localPlayer != null)
                {
                    _localPlayer.Angle = angle;
                }
                
                _activeInputDevice.ProcessNonPawnInput();
            }
        }

        /// <summary>
        /// Pawn control needs all four conditions: no menu open, UI state Spawned, not
        /// reconnecting, and a local pawn. For example, a menu opening while spawned makes it
        /// false, and the active device then gets ShowDeviceUI(false) until the menu closes.
        /// </summary>
        private void RefreshDeviceUI()
        {
            _canControlPawn = !MenuVisibilityController.IsAnyMenuOpen() 
                              && _gameplayUIState == GameplayUIState.Spawned 
                              && !_reconnecting
                              && _localPlayer != null;
            
            _activeInputDevice.ShowDeviceUI(_canControlPawn);
        }

        private void OnLocalPlayerCreated(PawnFacade localPlayer)
        {
            _localPlayer = localPlayer;
            RefreshDeviceUI();
        }

        private void OnGameplayUIStateChange(GameplayUIState state)
        {
            _gameplayUIState = state;
            RefreshDeviceUI();
        }

        private void OnReconnecting()
        {
            _reconnecting = true;
            RefreshDeviceUI();
        }

        private void OnReconnected()
        {
            _reconnecting = false;
            RefreshDeviceUI();
        }

        /// <summary>
        /// Both devices' UI is set here regardless of _canControlPawn: the inactive device gets
        /// false and the active one gets true until the next RefreshDeviceUI.
        /// </summary>
        private void OnGamepadConnected(bool connected)
        {
            _activeInputDevice = connected ? _gamepadInputDevice : _defaultInputDevice;
            IsGamepadConnected = connected;
            _defaultInputDevice.ShowDeviceUI(!IsGamepadConnected);
            _gamepadInputDevice.ShowDeviceUI(IsGamepadConnected);
        }

        private void OnMenuVisibilityChanged(MenuVisibilityInfo menuInfo)
        {
            RefreshDeviceUI();
        }
        
        /// <summary>
        /// A completed step uses PostCompletionInputAvailability, so it can allow different input
        /// once its goal is met. Each block flag is the inverse of its availability flag.
        /// </summary>
        private void OnFTUEStepChanged(FTUEStep currentStep, bool isCompleted)
        {
            var ftueInputAvailability = isCompleted ? currentStep.PostCompletionInputAvailability : currentStep.InputAvailability;
            _ftueBlockHorizontalInput = !ftueInputAvailability.HasFlag(FTUEInputAvailability.HorizontalInput);
            _ftueBlockVerticalInput = !ftueInputAvailability.HasFlag(FTUEInputAvailability.VerticalInput);
            _ftueBlockDodgeInput = !ftueInputAvailability.HasFlag(FTUEInputAvailability.DodgeInput);
            // Secondary firing needs the secondary weapon, so a step that allows it also allows
            // switching to it.
            _ftueBlockWeaponSwitching = !(ftueInputAvailability.HasFlag(FTUEInputAvailability.WeaponSwitching) ||
                                          ftueInputAvailability.HasFlag(FTUEInputAvailability.SecondaryFiring));
            // Firing stays open if either primary or secondary firing is allowed. A step that
            // allows only SecondaryFiring therefore unblocks both firing and weapon switching.
            _ftueBlockFiring = !(ftueInputAvailability.HasFlag(FTUEInputAvailability.PrimaryFiring) ||
                                 ftueInputAvailability.HasFlag(FTUEInputAvailability.SecondaryFiring));
            _ftueBlockUltimate = !ftueInputAvailability.HasFlag(FTUEInputAvailability.Ultimate);

            if (FtueService.CurrentStepIndex == FTUEStepIndex.GetFragGrenadeKillStep && isCompleted == true)
            {
                bool blockWeaponSwitching = _ftueBlockWeaponSwitching;
                _ftueBlockWeaponSwitching = false;
                _ftueBlockWeaponSwitching = blockWeaponSwitching;
            }
        }
    }
}
