/*
 * Shows the on-screen prompt for one configured input action, either as a keyboard/mouse label or
 * icon or as a fixed gamepad button name. Initialize must run after injection: it listens for
 * key-binding changes and gamepad connection events, records whether a gamepad is connected, and
 * draws the first prompt. ConfigureKey turns a desktop binding into text or an atlas sprite, while
 * ConfigureGamepadKey writes the label from GetGamepadAction. Dispose detaches both handlers.
 */
using Source.Game.InputDevices;
using Source.Game.UI.Menus.Settings;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class HUDKeyBindingUI : SYBEVAN.SYBEVANBehaviour, IInitialize, System.IDisposable
    {
        [Inject] KeyBindingChangedSignal KeyBindingChangedSignal { get; set; }
        [Inject] UserSettingsData UserSettingsData { get; set; }
        [Inject] GamepadInput GamepadInput { get; set; }

        /// <summary>
        /// Set once in Initialize; OnKeyChanged reads it to decide whether a desktop rebinding
        /// should redraw the prompt.
        /// </summary>
        bool _gamepadConnected;

        /// <summary>
        /// Compared by exact string equality against binding-change events and the gamepad switch,
        /// and used to look up the desktop binding, so its spelling must match those sources.
        /// </summary>
        [SerializeField] string _actionName;
        [SerializeField] Sprite _defaultSprite;
        [SerializeField] TMP_Text _text;
        [SerializeField] Image _image;
        [SerializeField] SpriteAtlas _uiMain;

        public void Initialize()
        {
            KeyBindingChangedSignal.Register(OnKeyChanged);
            GamepadInput.GamepadConnected += OnGamepadConnected;
            _gamepadConnected = GamepadInput.IsConnected;
            // Calling the handler directly draws the first prompt from the current connection
            // state instead of waiting for a connection event.
            OnGamepadConnected(_gamepadConnected);
        }

        public void Dispose()
        {
            // The null checks let Dispose run without throwing when injection never filled these
            // properties.
            KeyBindingChangedSignal?.UnRegister(OnKeyChanged);
            if(GamepadInput != null)
                GamepadInput.GamepadConnected -= OnGamepadConnected;
        }

        void OnKeyChanged(string actionName, Source.Game.InputDevices.Key key)
        {
            // Only rebinding events for this prompt's action matter, and they are skipped when a
            // gamepad was recorded as connected, because the gamepad label is showing then.
            if (actionName == _actionName && !_gamepadConnected)
            {
                ConfigureKey(key);
            }
        }

        void OnGamepadConnected(bool connected)
        {
            if (connected)
            {
                ConfigureGamepadKey();
            }
            else
            {
                ConfigureKey(UserSettingsData.ControllerSetttings.DesktopButtons.GetKey(_actionName));
            }
        }

        void ConfigureKey(Source.Game.InputDevices.Key key)
        {
            var keyCode = key.Button;
            var scroll = key.MouseScrollWheel;
            // Keyboard keys (KeyCode values below Mouse0) that are not scroll bindings are shown
            // as a text label.
            if(keyCode < KeyCode.Mouse0 && !scroll)
            {
                _text.enabled = true;
                _text.text = KeyBinder.GetHumanReadableTextForKey(key.Button);

                // A one-character label gets _defaultSprite as a key background; a longer label is
                // shown as bare text with the image hidden.
                if(_text.text.Length == 1)
                {
                   //We have a letter so lets set an icon background
                   _image.enabled = true;
                   _image.sprite = _defaultSprite;
                }
                else
                {
                    _image.enabled = false;
                }

            }
            else
            {
                // Mouse buttons and scroll bindings show only an icon; a code that matches none of
                // the branches below keeps whatever sprite the image already had.
                _text.enabled = false;
                _image.enabled = true;

                if(keyCode >= KeyCode.UpArrow && keyCode <= KeyCode.LeftArrow)
                {
                    _image.sprite = UISpriteHelper.GetArrowIcon(_uiMain, keyCode);
                }
                else if(keyCode >= KeyCode.Mouse0 && keyCode <= KeyCode.Mouse6)
                {
                    _image.sprite = UISpriteHelper.GetMouseButtonIcon(_uiMain, keyCode);
                }
                else if(scroll)
                {
                    // The wheel icon is chosen from the binding's scroll direction.
                    _image.sprite = UISpriteHelper.GetMouseAxisIcon(_uiMain, key.MouseScrollUpDirection);
                }
            }
        }

        void ConfigureGamepadKey()
        {
            _image.enabled = false;
            _text.enabled = true;
            _text.text = GetGamepadAction(_actionName);
        }

        /// <summary>
        /// Maps action names by exact, case-sensitive match to fixed gamepad button labels, with
        /// all three movement actions sharing the left-stick label. Any other name logs an error
        /// and returns the text None, which is then displayed as the prompt.
        /// </summary>
        string GetGamepadAction(string actionName)
        {
            switch (actionName)
            {
                case "BOOST":
                    return "LB";
                case "FIRE":
                    return "RT";
                case "FIRE SECONDARY":
                    return "LT";
                case "SCOREBOARD":
                    return "Select";
                case "MOVE LEFT":
                    return "LS";
                case "MOVE RIGHT":
                    return "LS";
                case "MOVE UP":
                    return "LS";
                case "USE ULTIMATE":
                    return "RB";
                case "SELECT":
                    return "A";
                case "MENU":
                    return "Start";
            }
            Debug.LogError($"Unable to get action! {actionName}");
            return "None";
        }

    }
}
