/*
 * Shows one key binding as either a text label or an icon and reports clicks on its button through
 * EditKey. Awake hooks the button and OnDestroy unhooks it. ConfigureKey chooses text or sprite
 * from the key's KeyCode and mouse-wheel flag. The static GetHumanReadableTextForKey shortens key
 * names for the text label.
 */
using SYBEVAN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using Source.Game.InputDevices;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class KeyBinder : SYBEVANBehaviour
    {
        /// <summary>
        /// Fires to request binding a key
        /// </summary>
        public event GenericHandler EditKey;

        [SerializeField] private Button _button;
        [SerializeField] private TextMeshProUGUI _boundButtonText;
        [SerializeField] private Image _boundButtonImage;
        [SerializeField] private SpriteAtlas _uiMain;

        protected override void Awake()
        {
            base.Awake();
            _button.onClick.AddListener(OnBindingButton);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _button.onClick.RemoveListener(OnBindingButton);
        }

        public void ConfigureKey(Key key)
        {
            KeyCode boundKeyCode = key.Button;
            bool isMouseWheelInput = key.MouseScrollWheel;

            // Codes below Mouse0 that are not wheel inputs use text; codes at or above Mouse0 and
            // wheel inputs use an icon.
            if (boundKeyCode < KeyCode.Mouse0 && isMouseWheelInput == false)
            {
                _boundButtonText.enabled = true;
                _boundButtonText.text = GetHumanReadableTextForKey(boundKeyCode);
                _boundButtonImage.enabled = false;
            }
            else
            {
                // If the bound key code is mapped to a static img
                _boundButtonImage.enabled = true;
                _boundButtonText.enabled = false;
                // The first matching test picks the sprite; if none matches, the image keeps its
                // previous sprite.
                if (boundKeyCode >= KeyCode.UpArrow && boundKeyCode <= KeyCode.LeftArrow)
                {
                    _boundButtonImage.sprite = UISpriteHelper.GetArrowIcon(_uiMain, boundKeyCode);
                }
                else if (boundKeyCode >= KeyCode.Mouse0 && boundKeyCode <= KeyCode.Mouse6)
                {
                    _boundButtonImage.sprite = UISpriteHelper.GetMouseButtonIcon(_uiMain, boundKeyCode);
                }
                else if (isMouseWheelInput)
                {
                    _boundButtonImage.sprite = UISpriteHelper.GetMouseAxisIcon(_uiMain, key.MouseScrollUpDirection);
                }
            }
        }

        /// <summary>
        /// Modifier keys get short labels; others use the enum name with "Alpha" removed (Alpha5
        /// gives "5") or "Keypad" replaced by "Num" (Keypad5 gives "Num5").
        /// </summary>
        public static string GetHumanReadableTextForKey(KeyCode code)
        {
            string humanReadableName = string.Empty;
            switch (code)
            {
                case KeyCode.LeftShift:
                    humanReadableName = "L-Shift";
                    break;
                case KeyCode.LeftAlt:
                    humanReadableName = "L-Alt";
                    break;
                case KeyCode.LeftControl:
                    humanReadableName = "L-Control";
                    break;
                case KeyCode.RightShift:
                    humanReadableName = "R-Shift";
                    break;
                case KeyCode.RightAlt:
                    humanReadableName = "R-Alt";
                    break;
                case KeyCode.RightControl:
                    humanReadableName = "R-Control";
                    break;
                default:
                    humanReadableName = code.ToString();
                    if (humanReadableName.Contains("Alpha"))
                    {
                        humanReadableName = humanReadableName.Replace("Alpha", string.Empty);
                    }
                    else if (humanReadableName.Contains("Keypad"))
                    {
                        humanReadableName = humanReadableName.Replace("Keypad", "Num");
                    }

                    break;
            }

            return humanReadableName;
        }

        private void OnBindingButton()
        {
            // With no subscribers the click is ignored.
            if(EditKey == null)
            {
                return;
            }

            EditKey();
        }
    }
}
