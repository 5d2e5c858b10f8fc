/*
 * Lets the player send one of six fixed emoji strings as a chat message. Initialize subscribes a
 * pointer-down handler on each assigned button, and OnDestroy removes the same handlers. Every
 * handler funnels into Send, which fires SendChatMessageSignal with its constant and then hides
 * the panel. Visibility is read from, and set through, the canvas group's alpha.
 */
using Source.Core.ArmajetClientService;
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN.DependencyInjection;

namespace Source.Game.UI.InGameMenu
{
    /// <summary>
    /// Panel in the <see cref="InGameMenu"/> that lets the player send quick chat options.
    /// </summary>
    public sealed class EmojiMenu : SYBEVANBehaviour, IDisplayable, IInitialize
    {
        /// <summary>
        /// These constants are the exact text passed to the signal, so editing one changes what
        /// every receiver gets.
        /// </summary>
        const string HappyFaceUnicode = "😎";
        const string LoveFaceUnicode = "😍";
        const string LaughingFaceUnicode = "😂";
        const string WowFaceUnicode = "😲";
        const string SadFaceUnicode = "😭";
        const string AngryFaceUnicode = "😠";

        /// <summary>
        /// Sent by a button in this menu when a player wants to selection of emoji messages.
        /// This signal will be sent to all connected users.
        /// </summary>
        [Inject]
        SendChatMessageSignal SendChatMessageSignal { get; set; }

        [SerializeField]
        PressedButton _happyFaceButton = default;

        [SerializeField]
        PressedButton _loveFaceButton = default;

        [SerializeField]
        PressedButton _laughingFaceButton = default;

        [SerializeField]
        PressedButton _wowFaceButton = default;

        [SerializeField]
        PressedButton _sadFaceButton = default;

        [SerializeField]
        PressedButton _angryFaceButton = default;

        [SerializeField]
        CanvasGroup _canvasGroup = default;

        /// <summary>
        /// Any alpha above zero counts as visible, including mid-fade. A missing canvas group
        /// always reads as hidden.
        /// </summary>
        public bool Visible => _canvasGroup != null && _canvasGroup.alpha > 0f;

        public void Initialize()
        {
            // A missing signal is only logged. The buttons are still wired, so presses then just
            // close the panel without sending anything.
            if (SendChatMessageSignal == null)
            {
                _logger.Log("SendChatMessageSignal not injected!");
            }
            // Each button is wired only if assigned, and missing ones are logged. The menu
            // therefore works with any subset of the six buttons.
            if (_happyFaceButton != null)
            {
                _happyFaceButton.PointerDown += OnHappyFace;
            }
            else
            {
                _logger.Log("_happyFaceButton not set!");
            }

            if (_loveFaceButton != null)
            {
                _loveFaceButton.PointerDown += OnLoveFace;
            }
            else
            {
                _logger.Log("_loveFaceButton not set!");
            }

            if (_laughingFaceButton != null)
            {
                _laughingFaceButton.PointerDown += OnLaughingFace;
            }
            else
            {
                _logger.Log("_laughingFaceButton not set!");
            }

            if (_wowFaceButton != null)
            {
                _wowFaceButton.PointerDown += OnWowFace;
            }
            else
            {
                _logger.Log("_wowFaceButton not set!");
            }

            if (_sadFaceButton != null)
            {
                _sadFaceButton.PointerDown += OnSadFace;
            }
            else
            {
                _logger.Log("_sadFaceButton not set!");
            }

            if (_angryFaceButton != null)
            {
                _angryFaceButton.PointerDown += OnAngryFace;
            }
            else
            {
                _logger.Log("_angryFaceButton not set!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // These removals mirror Initialize one-for-one and use the same null checks, so no
            // handler stays attached to a destroyed menu.
            if (_happyFaceButton != null)
            {
                _happyFaceButton.PointerDown -= OnHappyFace;
            }

            if (_loveFaceButton != null)
            {
                _loveFaceButton.PointerDown -= OnLoveFace;
            }

            if (_laughingFaceButton != null)
            {
                _laughingFaceButton.PointerDown -= OnLaughingFace;
            }
            
            if (_wowFaceButton != null)
            {
                _wowFaceButton.PointerDown -= OnWowFace;
            }
            
            if (_sadFaceButton != null)
            {
                _sadFaceButton.PointerDown -= OnSadFace;
            }
            
            if (_angryFaceButton != null)
            {
                _angryFaceButton.PointerDown -= OnAngryFace;
            }

            // Dropping the reference makes any later Send skip firing.
            SendChatMessageSignal = null;
        }

        /// <summary>
        /// Showing is the default. Without a canvas group the call does nothing, and Visible stays
        /// false.
        /// </summary>
        public void Display(bool show = true)
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.Display(show);
            }
        }

        /// <summary>
        /// Each face handler differs only in the constant it passes to Send.
        /// </summary>
        void OnAngryFace()
        {
            Send(AngryFaceUnicode);
        }

        void OnSadFace()
        {
            Send(SadFaceUnicode);
        }

        void OnWowFace()
        {
            Send(WowFaceUnicode);
        }

        void OnLaughingFace()
        {
            Send(LaughingFaceUnicode);
        }

        void OnLoveFace()
        {
            Send(LoveFaceUnicode);
        }

        void OnHappyFace()
        {
            Send(HappyFaceUnicode);
        }

        void Send(string message)
        {
            // Hiding follows the send unconditionally, so a press always closes the panel even
            // when nothing was fired.
            if (SendChatMessageSignal != null)
            {
                SendChatMessageSignal.Fire(message);
            }
            Display(false);
        }
    }
}
