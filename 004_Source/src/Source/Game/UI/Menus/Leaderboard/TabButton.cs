/*
 * Tab button that reports presses without changing its own state; the listener decides selection
 * by calling Select or Deselect. Selection swaps the button sprite, sets the label colour and
 * shows the tab's panel. The default sprite captured in Awake is what Deselect restores.
 */
using SYBEVAN;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Source.Core.Util;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class TabButton : SYBEVANBehaviour
    {
        /// <summary>
        /// Handler type for TabButtonPressed; the pressed button passes itself so one listener can
        /// serve several tabs.
        /// </summary>
        public delegate void TabButtonPressedHandler(TabButton button);

        [SerializeField]
        private CustomColors _customColors;

        [SerializeField]
        private PressedButton _button;
        [SerializeField]
        private GameObject _panel;
        [SerializeField]
        private TMP_Text _text;

        public event TabButtonPressedHandler TabButtonPressed;

        /// <summary>
        /// Set only by Select and Deselect; a press alone does not change it.
        /// </summary>
        private bool _selected;
        private Sprite _defaultSprite;

        public bool IsSelected { get => _selected; }

        protected override void Awake()
        {
            base.Awake();

            if (_button != null)
            {
                _button.onClick.AddListener(OnTabButtonPressed);
            }
            else
            {
                LogError("Button reference not set! GameObject: {0}", name);
            }

            // The sprite captured here is the unselected look that Deselect restores.
            _defaultSprite = _button.image.sprite;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_button != null)
            {
                _button.onClick.RemoveListener(OnTabButtonPressed);
            }
        }

        /// <summary>
        /// Shows the pressed sprite only when the button's transition is SpriteSwap, sets the label
        /// to white, and opens the tab's panel.
        /// </summary>
        public void Select()
        {
            if (_button.image != null && _button.transition == Selectable.Transition.SpriteSwap)
            {
                _button.image.sprite = _button.spriteState.pressedSprite;
            }

            if (_text != null)
            {
                _text.color = _customColors.White;
            }

            _selected = true;

            if (_panel != null)
            {
                _panel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Mirrors Select: restores the captured default sprite, sets the label to light grey, and
        /// hides the panel.
        /// </summary>
        public void Deselect()
        {
            if (_button.image != null && _button.transition == Selectable.Transition.SpriteSwap)
            {
                _button.image.sprite = _defaultSprite;
            }

            if (_text != null)
            {
                _text.color = _customColors.LightGrey;
            }

            _selected = false;

            if (_panel != null)
            {
                _panel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Copies the event to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private void OnTabButtonPressed()
        {
            TabButtonPressedHandler handler = TabButtonPressed;

            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
