/*
 * A pooled chat line that shows coloured text and hides its object once a per-frame timer passes
 * the entry's duration. SetText shows the entry but leaves the timer reset and stopped, so the
 * entry does not expire until ResumeTimer is called.
 */
using SYBEVAN.DependencyInjection.Factories;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Chat
{
    public sealed class ChatEntry : MonoPoolable
    {
        private const float StopTimer = 20f;
        private float _timer;
        private float _duration;
        private GameObject _gameObject;
        private bool _runTimer;

        [SerializeField]
        private TextMeshProUGUI _chatText;

        /// <summary>
        /// True only while the object is active in the hierarchy, so a hidden parent also makes it
        /// false.
        /// </summary>
        public bool Visible => _gameObject != null && _gameObject.activeInHierarchy;

        protected override void Awake()
        {
            base.Awake();

            _gameObject = gameObject;

            if (_chatText == null)
            {
                LogError("Chat text reference not set! GameObject: {0}", name);
            }
        }

        private void Update()
        {
            if (_runTimer)
            {
                // Counts while the timer is at or under the duration, and hides the entry on the
                // first running frame where it goes past.
                if (_timer <= _duration)
                {
                    _timer += Time.deltaTime;
                }
                else
                {
                    Display(false);

                    _runTimer = false;
                }
            }
        }

        public void SetText(string text, Color color)
        {
            SetText(text, color, 10f);
        }

        public void SetText(string text, Color color, float duration)
        {
            _duration = duration;

            if (_chatText != null)
            {
                _chatText.text = text;
                _chatText.color = color;
            }

            // A duration of zero or less hides the entry at once.
            Display(_duration > 0f);

            ResetTimer();
        }

        public void Display(bool show)
        {
            if (_gameObject != null)
            {
                _gameObject.SetActive(show);
            }
        }

        public void PauseTimer()
        {
            _runTimer = false;
        }

        public void ResumeTimer()
        {
            _runTimer = true;
        }

        public void ResetTimer()
        {
            _timer = 0f;
            _runTimer = false;
        }

        /// <summary>
        /// Jumps the timer to 20. With a duration of 10, 20 &gt; 10, so a running timer hides the
        /// entry on the next Update. A duration of 20 or more keeps counting, and a stopped timer
        /// is not started.
        /// </summary>
        public void CancelTimer()
        {
            _timer = StopTimer;
        }
    }
}
