/*
 * Asset holding input tuning values: desktop button and gamepad mappings, an input logging switch,
 * four joystick deadzones, and firing and dodge timings. Each serialized field is exposed only
 * through a getter, so other code reads these values but cannot set them.
 */
using UnityEngine;

namespace Source.Game.InputDevices
{
    public sealed class InputDeviceSettings : ScriptableObject
    {
        [SerializeField] private DesktopButtons _desktopButtons;
        [SerializeField] private GamepadMappings _gamepadMappings;
        [SerializeField] private bool _logInput;
        
        /// <summary>
        /// Each deadzone is limited to 0..1 in the Inspector and defaults to 0.4.
        /// </summary>
        [Range(0, 1)]
        [SerializeField] private float _joystickMovementDeadzone = 0.4f;
        
        [Range(0, 1)]
        [SerializeField] private float _joystickJetpackDeadzone = 0.4f;
        
        [Range(0, 1)]
        [SerializeField] private float _joystickPrimaryFireDeadZone = 0.4f;
        
        [Range(0, 1)]
        [SerializeField] private float _joystickSecondaryFireDeadZone = 0.4f;
        
        /// <summary>
        /// The timing values carry no Range attribute, so the Inspector accepts any float. Their
        /// defaults are 0.25, 0.1, 0.5 and 0.2.
        /// </summary>
        [SerializeField] private float _weaponSwitchFireDelay = 0.25f;
        [SerializeField] private float _minAutoFireTime = 0.1f;
        [SerializeField] private float _maxAutoFireTime = 0.5f;
        [SerializeField] private float _dodgeInterval = 0.2f;
        
        public DesktopButtons DesktopButtons => _desktopButtons;
        public GamepadMappings GamepadMappings => _gamepadMappings;
        public bool LogInput => _logInput;
        public float JoystickMovementDeadzone => _joystickMovementDeadzone;
        public float JoystickPrimaryFireDeadzone => _joystickPrimaryFireDeadZone;
        public float JoystickSecondaryFireDeadzone => _joystickSecondaryFireDeadZone;
        public float JoystickJetpackDeadzone => _joystickJetpackDeadzone;
        public float WeaponSwitchFireDelay => _weaponSwitchFireDelay;
        public float MinAutoFireTime => _minAutoFireTime;
        public float MaxAutoFireTime => _maxAutoFireTime;
        public float DodgeInterval => _dodgeInterval;
    }
}
