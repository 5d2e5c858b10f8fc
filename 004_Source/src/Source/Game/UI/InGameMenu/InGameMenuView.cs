/*
 * Shows the HUD's scoreboard, chat and emoji buttons and passes on their pointer-down events as
 * its own events for the controller. Its visibility combines the base displayable state with a
 * CanvasGroup. While the first-time flow is active, every Display call is forced to hide. When
 * _isDesktop is set, all three buttons stay inactive.
 */
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.FTUE;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.InGameMenu
{
    public sealed class InGameMenuView : BaseDisplayable, IInGameMenuView, IInitialize
    {
        public event UIPressedButtonHandler ChatButtonPressed;
        public event UIPressedButtonHandler EmojiButtonPressed;
        public event UIPressedButtonHandler ScoreboardButtonPressed;
        private bool _isDesktop;
        [Inject] FTUEService FTUEService { get; set; }
        [SerializeField] private PressedButton _scoreboardButton = null;
        [SerializeField] private PressedButton _chatButton = null;
        [SerializeField] private PressedButton _emojiButton = null;
        [SerializeField] private CanvasGroup _canvasGroup = null;
        /// <summary>
        /// Visible only when the base reports visible and the canvas group's alpha is above zero;
        /// for example, visible with alpha 0 gives false, and with no canvas group the result is
        /// always false.
        /// </summary>
        public override bool Visible
        {
            get
            {
                if(_canvasGroup != null)
                    return base.Visible && _canvasGroup.alpha > 0f;
                return false;
            }
        }

        /// <summary>
        /// Hides the buttons on desktop, hooks their pointer-down events, and hides the HUD if the
        /// first-time flow is running; FTUEService must already be injected here because it is read
        /// without a check.
        /// </summary>
        public void Initialize()
        {
            if (_scoreboardButton != null)
            {
                _scoreboardButton.gameObject.SetActive(!_isDesktop);
                _scoreboardButton.PointerDown += OnScoreboardButtonPressed;
            }
            else
            {
                LogError("Scoreboard button reference not set! GameObject: {0}", name);
            }
                
            if (_chatButton != null)
            {
                _chatButton.gameObject.SetActive(!_isDesktop);
                _chatButton.PointerDown += OnChatButtonPressed;
            }
            else
            {
                LogError("Chat button reference not set! GameObject: {0}", name);
            }

            if (_emojiButton != null)
            {
                _emojiButton.gameObject.SetActive(!_isDesktop);
                _emojiButton.PointerDown += OnEmojiButtonPressed;
                
            }
            else
            {
                LogError("Emoji button reference not set! GameObject: {0}", name);
            }
            if (FTUEService.IsActive)
            {
                Display(false);    
            }
        }

        /// <summary>
        /// Removes the button handlers added in Initialize so destroyed buttons do not keep calling
        /// into this view.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_scoreboardButton != null)
            {
                _scoreboardButton.PointerDown -= OnScoreboardButtonPressed;
            }
            if (_chatButton != null)
            {
                _chatButton.PointerDown -= OnChatButtonPressed;
            }
            if (_emojiButton != null)
            {
                _emojiButton.PointerDown -= OnEmojiButtonPressed;
            }

            FTUEService = null;
        }

        /// <summary>
        /// While the first-time flow is active, show is forced to false, so no caller can bring up
        /// the HUD then; the canvas group and the base state are both updated with the same value.
        /// </summary>
        public override void Display(bool show=true)
        {
            if (FTUEService.IsActive)
            {
                show = false;
            }
            if (_canvasGroup != null)
            {
                _canvasGroup.Display(show);
            }
            base.Display(show);
        }
        
        /// <summary>
        /// Chat and emoji buttons are switched together and are active only when chat is enabled
        /// and the platform is not desktop.
        /// </summary>
        public void SetChat(bool enabled)
        {
            if (_chatButton != null)
            {
                _chatButton.gameObject.SetActive(enabled && !_isDesktop);
            }

            if (_emojiButton != null)
            {
                _emojiButton.gameObject.SetActive(enabled && !_isDesktop);
            }
        }

        private void OnEmojiButtonPressed()
        {
            EmojiButtonPressed?.Invoke();
        }
        
        private void OnChatButtonPressed()
        {
            ChatButtonPressed?.Invoke();
        }

        private void OnScoreboardButtonPressed()
        {
            ScoreboardButtonPressed?.Invoke();
        }
    }
}
