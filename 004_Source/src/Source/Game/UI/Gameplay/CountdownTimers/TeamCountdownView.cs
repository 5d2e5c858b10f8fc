/*
 * Shows a team-coloured countdown card. Init sets the title and tint and hides the card; Show
 * activates it, triggers the animator with its intro audio, and starts a fixed 1.5-second window
 * that IsPlaying reports.
 */
using Source.Core.Audio;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
    public sealed class TeamCountdownView : SYBEVANBehaviour
    {
        private const float Duration = 1.5f;

        private static readonly int ShowParam = Animator.StringToHash("Show");

        [SerializeField] private Animator _animator;
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private Image[] _tintedImages;
        [SerializeField] private AudioEvent _countdownIntroAudioEvent;

        [Inject] private IAudioService AudioService { get; set; }

        private float _showTime;

        /// <summary>
        /// Based only on time; before the first Show, _showTime is 0, so this is true only while
        /// Time.time is under 1.5 seconds.
        /// </summary>
        public bool IsPlaying => Time.time < _showTime + Duration;

        public void Init(Color teamColor, string title)
        {
            if (_titleText != null)
            {
                _titleText.text = title;
            }

            for (int i = 0; i < _tintedImages.Length; i++)
            {
                float alpha = _tintedImages[i].color.a;
                teamColor.a = alpha;

                _tintedImages[i].color = teamColor;
            }

            gameObject.SetActive(false);
        }

        public void Show()
        {
            _showTime = Time.time;
            gameObject.SetActive(true);

            // The intro audio plays only when an animator is assigned.
            if (_animator != null)
            {
                _animator.SetTrigger(ShowParam);
                AudioService.Play(_countdownIntroAudioEvent);
            }
        }
    }
}
