/*
 * Hosts the settings panel and pushes the stored settings out through signals when it starts.
 * Initialize moves _settingsView under this object, turns it on, finds the SettingsControlsView
 * among its children and has it build prompts under _menuRoot. When user settings were injected,
 * it then fires each display, controller and frame rate signal with its stored value so listeners
 * start in step with the saved data. While the component is enabled, the chat menu is hidden
 * through HideChatMenuSignal. On destroy the settings are saved before every reference is dropped.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.GenericSignals;
using Source.Game.Objects;
using Source.Game.Objects.Pawns.View;
using Source.Game.UI.Chat;
using Source.Game.UI.Gameplay.DamageNumbers;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Navigation;
using UnityEngine;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class GameplaySettingsView : SYBEVANBehaviour, IInitialize
    {
        [SerializeField] private GameObject _settingsView;
        [SerializeField] private Transform _menuRoot;

        [Inject] private NavigationBarSignal NavigationBarSignal { set => _navigationBarSignal = value; }
        [Inject] private UserSettingsData UserSettingsData { set => _userSettingsData = value; }
        [Inject] private ShowDamageNumberSignal ShowDamageNumberSignal { set => _showDamageNumbersSignal = value; }
        [Inject] private ShowHUDSignal ShowHUDSignal { set => _showHUDSignal = value; }
        [Inject] private ShowGoreSignal ShowGoreSignal { set => _showGoreSignal = value; }
        [Inject] private ShowAliasSignal ShowAliasSignal { set => _showAliasSignal = value; }
        [Inject] private ShowHealthBarsSignal ShowHealthBarsSignal { get; set; }
        [Inject] private AdaptiveControllerSignal AdaptiveControllerSignal { set => _adaptiveControllerSignal = value; }
        [Inject] private VirtualJoystickLayoutSignal VirtualJoystickLayoutSignal { set => _virtualJoystickLayoutSignal = value; }
        [Inject] private SaveUserSettingsSignal SaveUserSettingsSignal { set => _saveUserSettingsSignal = value; }
        [Inject] private HideChatMenuSignal HideChatMenuSignal { set => _hideChatMenuSignal = value; }
        [Inject] private FrameRateChangedSignal FrameRateChangedSignal { set => _frameRateChangedSignal = value; }

        private NavigationBarSignal _navigationBarSignal;
        private UserSettingsData _userSettingsData;
        private ShowDamageNumberSignal _showDamageNumbersSignal;
        private ShowHUDSignal _showHUDSignal;
        private ShowGoreSignal _showGoreSignal;
        private ShowAliasSignal _showAliasSignal;

        private SettingsControlsView _settingsControlView;
        private AdaptiveControllerSignal _adaptiveControllerSignal;
        private VirtualJoystickLayoutSignal _virtualJoystickLayoutSignal;
        private SaveUserSettingsSignal _saveUserSettingsSignal;
        private HideChatMenuSignal _hideChatMenuSignal;
        private FrameRateChangedSignal _frameRateChangedSignal;

        public void Initialize()
        {
            // Passing false keeps the view's local position and scale instead of its world
            // placement.
            _settingsView.transform.SetParent(_transform, false);
            _settingsView.gameObject.SetActive(true);

            // The true argument includes inactive children in the search.
            _settingsControlView = _settingsView.GetComponentInChildren<SettingsControlsView>(true);
            _settingsControlView.GeneratePrompts(_menuRoot);

            // Without injected settings, no initial values are broadcast.
            if(_userSettingsData != null)
            {
                ControlsSettingData controlsSettingData = _userSettingsData.ControllerSetttings;
                GameplaySettingsData gameplaySettingsData = _userSettingsData.GameplaySettingsData;
                _showDamageNumbersSignal.Fire(gameplaySettingsData.DamageNumbers);
                _showHUDSignal.Fire(gameplaySettingsData.ShowHUD);
                _showGoreSignal.Fire(gameplaySettingsData.ShowGore);
                _showAliasSignal.Fire(gameplaySettingsData.PlayerNames);
                ShowHealthBarsSignal.Fire(gameplaySettingsData.ShowHealthBars);
                _adaptiveControllerSignal.Fire(controlsSettingData.AdaptiveJoystick);
                _virtualJoystickLayoutSignal.Fire(controlsSettingData.RightHandedJoystick);
                _frameRateChangedSignal.Fire(gameplaySettingsData.FPS);
            }
        }

        private void OnEnable()
        {
            // The null check skips the signal when the field is not set, for example after
            // OnDestroy cleared it.
            if (_hideChatMenuSignal != null)
            {
                _hideChatMenuSignal.Fire(true);
            }
        }

        private void OnDisable()
        {
            if (_hideChatMenuSignal == null)
            {
                return;
            }

            _hideChatMenuSignal.Fire(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Saving happens before the fields are cleared, since clearing nulls this signal.
            if(_saveUserSettingsSignal != null)
            {
                _saveUserSettingsSignal.Fire();
            }

            _navigationBarSignal = null;
            _userSettingsData = null;
            _showDamageNumbersSignal = null;
            _showHUDSignal = null;
            _showGoreSignal = null;
            _showAliasSignal = null;

            _settingsControlView = null;
            _adaptiveControllerSignal = null;
            _virtualJoystickLayoutSignal = null;
            _saveUserSettingsSignal = null;
            _hideChatMenuSignal = null;
            _frameRateChangedSignal = null;
        }
    }
}
