/*
 * Shows a player's chat text, or a typing placeholder, above them. SetText displays a message and
 * restarts a timer that hides it after _displayDuration seconds of scaled time. SetTypingEffect
 * shows or hides the placeholder only when its state actually changes.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class PlayerChatUI : SYBEVAN.SYBEVANBehaviour
    {
        [SerializeField]
        private TMP_Text _text;
        [SerializeField]
        private float _displayDuration = 4.0f;

        private const string TypingText = "...";

        private bool _typingTextEnabled;
        private Coroutine _hideTextCoroutine;

        public void SetText(string text)
        {
            // Messages are dropped while the component is inactive, because a coroutine could not
            // be started there.
            if (isActiveAndEnabled)
            {
                // Stopping the previous hide timer gives each new message its full display time.
                if (_hideTextCoroutine != null)
                {
                    StopCoroutine(_hideTextCoroutine);
                    _hideTextCoroutine = null;
                }

                // Clears the typing state first. If the placeholder was showing, this hides the
                // text, which is re-enabled just below.
                SetTypingEffect(false);

                if (_text != null)
                {
                    _text.enabled = true;
                    _text.text = text;
                    _hideTextCoroutine = StartCoroutine(HideTextRoutine());
                }
            }
        }

        public void SetActive(bool isVisible)
        {
            if (_text != null)
            {
                _text.gameObject.SetActive(isVisible);
            }
        }

        public void ClearChatUI()
        {
            if (_text != null)
            {
                _text.text = string.Empty;
            }
        }

        public void SetTypingEffect(bool enabled)
        {
            if (_text != null)
            {
                // Checking the stored flag means repeated calls with the same value leave the text
                // untouched.
                if (enabled && !_typingTextEnabled)
                {
                    _text.enabled = true;
                    _text.text = TypingText;
                }
                else if (!enabled && _typingTextEnabled)
                {
                    _text.enabled = false;
                }
            }

            _typingTextEnabled = enabled;
        }

        private IEnumerator HideTextRoutine()
        {
            yield return new WaitForSeconds(_displayDuration);

            if (_text != null)
            {
                _text.enabled = false;
            }
        }
    }
}
