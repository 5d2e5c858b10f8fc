/*
 * Registers with the DI container the aim and fire engines, the charge controllers, the shared
 * input state, the touch and gamepad services, one IInputDevice chosen by platform, the
 * InputController and the settings signals. Scene objects assigned in the Inspector are passed to
 * the touch HUD binding and to the chosen device's constructor arguments. Once the scene starts,
 * Start asks the base installer for delayed injection of the device and the client service.
 */
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Signals;
using Source.Core.ArmajetClientService;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Game.InputDevices
{
    /// <summary>
    /// Binds the input services for gameplay: the touch device on phones (or when forced), the
    /// keyboard and mouse device elsewhere (the Mac one on macOS), and the gamepad input.
    /// </summary>
    public sealed class InputDeviceInstaller : DelayInstaller
    {
        [SerializeField]private Transform _reticle;
        [SerializeField]private GameObject _hud;
        [SerializeField]private TouchHUDPackage _mobileHUDInput;
        [SerializeField]private GameObject _virtualController;
        [SerializeField]private GameObject _mobileHud;
        /// <summary>
        /// When set, the touch device is bound even on desktop platforms.
        /// </summary>
        [SerializeField]private bool _forceMobileInput;
        
        public override void InstallBindings(SYBEVAN.DependencyInjection.Containers.IContainer container)
        {
            container.Bind<AutoAimEngine>().AsSingle<AutoAimEngine>();
            container.Bind<FireEngine>().AsSingle<FireEngine>();
            container.Bind<AmmoChargeController>().AsSingle<AmmoChargeController>().NonLazy();
            container.Bind<WeaponChargeController>().AsSingle<WeaponChargeController>().NonLazy();
            container.Bind<InputStateContainer>().AsSingle<InputStateContainer>();
            container.Bind<ActivateNavbarButtonSignal>().AsSingle<ActivateNavbarButtonSignal>();
	        
            container.Bind<ITouchInputService>().AsSingle<TouchEventService>().NonLazy();
            container.Bind<InputDeviceSignals>().AsSingle<InputDeviceSignals>();
            container.Bind<TouchHUDPackage>().AsSingle<TouchHUDPackage>(_mobileHUDInput);
            // GamepadInstaller adds its own bindings to the same container at this point, before
            // the gamepad device and the controller are bound.
            GamepadInstaller.InstallBindings(container);
            container.Bind<GamepadInputDevice>().AsSingle<GamepadInputDevice>().NonLazy();
            
            // Only Android and iPhone count as mobile. Any other platform, including the editor,
            // takes the macOS or desktop branch unless _forceMobileInput is set.
            bool isMobile = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
            if (isMobile || _forceMobileInput)
            {
                container.Bind<IInputDevice>()
                    .AsSingle<TouchInputDevice>()
                    .WithArguments(_virtualController, _mobileHud)
                    .NonLazy();
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                container.Bind<IInputDevice>().AsSingle<OSXInputDevice>().WithArguments(_reticle, _hud).NonLazy();
            }
            else
            {
                container.Bind<IInputDevice>().AsSingle<DesktopInputDevice>().WithArguments(_reticle, _hud).NonLazy();
            }
            
            // InputController's constructor takes an IInputDevice and a GamepadInputDevice, both
            // bound above, and the platform device chosen here becomes its default device.
            container.Bind<NorviRio.Core.Input.IInputController>().AsSingle<InputController>().NonLazy();
            container.BindSelf<AdaptiveControllerSignal>();
            container.BindSelf<VirtualJoystickLayoutSignal>();
            container.BindSelf<MouseSensitivityChangedSignal>();
            container.BindSelf<KeyBindingChangedSignal>();
        }

        private void Start()
        {
            DelayInject<IInputDevice, IArmajetClientService>();
        }
    }
}
