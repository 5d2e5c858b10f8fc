/*
 * Modal prompt that waits for one key, mouse button or wheel movement and hands it back as a Key.
 * ListenForInput stores the callback, resets the texts and shows the object. Tick then polls Unity
 * input only while the object is active in the hierarchy. A supported key or a wheel movement is
 * passed to the callback and hides the prompt. Return, Escape or Tab raise
 * KeybindPromptCanceledEvent and hide it, and any other key leaves the prompt open with an error
 * message.
 */
using System.Collections.Generic;
using SYBEVAN;
using SYBEVAN.Tickers;
using Source.Game.InputDevices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class KeyBinderPrompt : SYBEVANBehaviour, ITickable
    {
        public delegate void KeybindPromptCanceled();

        public event KeybindPromptCanceled KeybindPromptCanceledEvent;

        [SerializeField] private TextMeshProUGUI _bindCommandText;
        [SerializeField] private TextMeshProUGUI _statusText;
        [SerializeField] private Color _normalColor;
        [SerializeField] private Color _invalidKeyColor;

        private const int MaxMouseButtons = 6;
        private static readonly string UnsupportedKeyFormat = "'{0}' is not a supported key, please try again.";
        private static readonly string PickKeyText = "Press any key now or 'Return' to cancel";

        private const int NumericKeyCodeOffset = 208;

        private GameObject _gameObject;
        private UIElementHandler<Key> _keyPressedCallback;
        /// <summary>
        /// Tick checks this list in order, and the first pressed entry wins.
        /// </summary>
        private List<KeyCode> _supportedKeys;
        private int _supportedKeysCount;

        protected override void Awake()
        {
            base.Awake();
            _gameObject = gameObject;
            _supportedKeys = new List<KeyCode>();
            // Starts hidden, so Tick does nothing until ListenForInput shows the prompt.
            _gameObject.SetActive(false);

            //Filling the key codes that we support
            //Actual order doesnt really matter as we just use the supported keys list
            for (KeyCode codeIndex = KeyCode.A; codeIndex <= KeyCode.Z; codeIndex++)
            {
                _supportedKeys.Add(codeIndex);
            }

            for (KeyCode codeIndex = KeyCode.Alpha0; codeIndex <= KeyCode.Alpha9; codeIndex++)
            {
                _supportedKeys.Add(codeIndex);
                // Also allows the key code NumericKeyCodeOffset above each digit key.
                _supportedKeys.Add(codeIndex + NumericKeyCodeOffset);
            }

            _supportedKeys.Add(KeyCode.LeftShift);
            _supportedKeys.Add(KeyCode.LeftControl);
            _supportedKeys.Add(KeyCode.LeftAlt);

            _supportedKeys.Add(KeyCode.RightShift);
            _supportedKeys.Add(KeyCode.RightControl);
            _supportedKeys.Add(KeyCode.RightAlt);

            _supportedKeys.Add(KeyCode.Space);
            _supportedKeys.Add(KeyCode.UpArrow);
            _supportedKeys.Add(KeyCode.LeftArrow);
            _supportedKeys.Add(KeyCode.RightArrow);
            _supportedKeys.Add(KeyCode.DownArrow);

            _supportedKeys.Add(KeyCode.Mouse0);
            _supportedKeys.Add(KeyCode.Mouse1);
            _supportedKeys.Add(KeyCode.Mouse2);
            _supportedKeys.Add(KeyCode.Mouse3);
            _supportedKeys.Add(KeyCode.Mouse4);
            _supportedKeys.Add(KeyCode.Mouse5);
            _supportedKeys.Add(KeyCode.Mouse6);

            _supportedKeysCount = _supportedKeys.Count;
        }

        public void Tick()
        {
            if (_gameObject != null && _gameObject.activeInHierarchy)
            {
                if (Input.anyKeyDown)
                {
                    KeyCode keyCode = KeyCode.None;
                    for(int i = 0; i < _supportedKeysCount; ++i)
                    {
                        KeyCode code = _supportedKeys[i];
                        if (Input.GetKeyDown(code))
                        {
                            keyCode = code;
                            break;
                        }
                    }

                    if (keyCode != KeyCode.None)
                    {
                        Key key = new Key(keyCode);
                        _keyPressedCallback?.Invoke(key);
                        // Hiding the prompt stops further polling in Tick.
                        _gameObject.SetActive(false);
                    }
                    else
                    {
                        // No supported key matched: scan codes from Backspace up to, but not
                        // including, Mouse6 to name the pressed key or detect a cancel key.
                        KeyCode pressedKey = KeyCode.Backspace;
                        for (; pressedKey < KeyCode.Mouse6; pressedKey++)
                        {
                            if (Input.GetKeyDown(pressedKey))
                            {
                                break;
                            }
                        }

                        if (pressedKey == KeyCode.Return || pressedKey == KeyCode.Escape || pressedKey == KeyCode.Tab)
                        {
                            KeybindPromptCanceledEvent?.Invoke();
                            _gameObject.SetActive(false);
                        }
                        else
                        {
                            // The prompt stays open so the player can try another key.
                            _statusText.text = string.Format(UnsupportedKeyFormat, pressedKey);
                            _statusText.color = _invalidKeyColor;
                        }
                    }
                }
                else if (Input.GetAxis(Key.MouseScroll) != 0)
                {
                    float mouseScrollInput = Input.GetAxis(Key.MouseScroll);
                    Key key = new Key(true, mouseScrollInput > 0);
                    _keyPressedCallback?.Invoke(key);
                    _gameObject.SetActive(false);
                }
            }
        }

        public void ListenForInput(string actionName, UIElementHandler<Key> keyCallback)
        {
            // A later call replaces the earlier callback; it is not cleared after it fires.
            _keyPressedCallback = keyCallback;
            _bindCommandText.text = actionName;
            _statusText.text = PickKeyText;
            _statusText.color = _normalColor;
            _gameObject.SetActive(true);
        }
    }
}
