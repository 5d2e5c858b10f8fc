/*
 * Unity view for the chat window: a canvas group shows or hides the window while the history panel
 * slides between a closed and an expanded height, and entries are parented into a content rect
 * that is re-laid out after each change. The TextMeshPro input field is cleared and focused on
 * request, and when editing ends it raises CloseButton, which the controller treats as the moment
 * to read and send the text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Chat
{
    public sealed class ChatMenuView : BaseDisplayable, IChatMenuView
    {
        /// <summary>
        /// Y positions of the history panel: -8 while the window is open, -160 while closed.
        /// </summary>
        private static readonly float ClosedChatOffset = -160f;
        private const           float ExpandedChatOffset = -8f;

        [SerializeField] private CanvasGroup _chatMenu;
        [SerializeField] private RectTransform _content;
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private RectTransform _chatHistoryTranform;
        [SerializeField] private Canvas _canvas;

        #region IChatMenuView

        public event UIPressedButtonHandler CloseButton;

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Logs each missing serialized reference, hooks the end-edit listener that drives closing,
        /// and leaves the window hidden to start.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if( _content == null )
            {
                LogError( "Content reference not set! GameObject: {0}", name );
            }

            if( _chatMenu == null )
            {
                LogError( "Chat menu reference not set! GameObject: {0}", name );
            }

            if( _inputField != null )
            {
                _inputField.shouldHideMobileInput = true;
                _inputField.onEndEdit.AddListener( OnEndEdit );
            }
            else
            {
                LogError( "Input field reference not set! GameObject: {0}", name );
            }

            if (_chatHistoryTranform == null)
            {
                LogError("Chat history transform reference not set! GameObject: {0}", name);
            }

            // Turn off display to setup the component
            Display( false );
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if( _inputField != null )
            {
                _inputField.onEndEdit.RemoveListener( OnEndEdit );
            }
        }

        #endregion

        #region IChatMenuView

        /// <summary>
        /// The newest entry goes to the top of the content with its local position, rotation and
        /// scale reset, and the layout is rebuilt so it takes its place at once.
        /// </summary>
        public void Add( ChatEntry entry )
        {
            if( entry != null
                && entry.Transform != null )
            {
                Transform transform = entry.Transform;
                transform.SetParent( _content, false );

                // Place the new item at the top
                transform.SetAsFirstSibling();

                // Reset local transforms
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.localScale    = Vector3.one;
                
                LayoutRebuilder.ForceRebuildLayoutImmediate( _content );
            }
        }

        public override void Display( bool show = true )
        {
            if( _chatMenu != null )
            {
                _chatMenu.Display( show );
            }

            if (_chatHistoryTranform != null)
            {
                Vector2 anchoredPosition = _chatHistoryTranform.anchoredPosition;
                // Example: opening sets the history panel's y to -8 and closing sets it to -160; x
                // is kept.
                anchoredPosition.y = show ? ExpandedChatOffset : ClosedChatOffset;
                _chatHistoryTranform.anchoredPosition = anchoredPosition;
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate( _content );

            base.Display( show );
        }

        /// <summary>
        /// Deactivating first drops any old focus; showing then clears the text, focuses the field
        /// and puts the caret at the start. Hiding only deactivates, so the text stays for
        /// GetChatMessage.
        /// </summary>
        public void ShowInput( bool show )
        {
            if( _inputField != null )
            {
                _inputField.DeactivateInputField();

                if( show )
                {
                    _inputField.text = string.Empty;
                    _inputField.ActivateInputField();
                    _inputField.MoveToStartOfLine( false, false );
                }
            }
        }

        public string GetChatMessage()
        {
            string chatMessage = string.Empty;

            if( _inputField != null )
            {
                chatMessage = _inputField.text;
            }

            return chatMessage;
        }

        public void ForceRebuildLayoutImmediate()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate( _content );
        }

        /// <summary>
        /// Only toggles the canvas; the canvas group and open state stay as they are.
        /// </summary>
        public void ToggleVisibility( bool visible )
        {
            _canvas.enabled = visible;
        }

        #endregion

        #region Private Methods

        private void OnCloseButtonPressed()
        {
            CloseButton?.Invoke();
        }

        #endregion

        #region Events

        /// <summary>
        /// Any end of editing, such as submitting or leaving the field, counts as closing the
        /// window.
        /// </summary>
        private void OnEndEdit( string text )
        {
            OnCloseButtonPressed();
        }

        #endregion
    }
}
