/*
 * Shows a game-mode intro card. Init fills in the title, description, icon and tint, then hides
 * the object. Show starts a coroutine through the injected coroutine runner. The coroutine waits
 * for any scene load to finish, then waits IdleDuration, and only then activates the card, plays
 * the effect and voice audio and triggers the animator. Callers poll IsPlaying to learn when the
 * intro is over.
 */
using System.Collections;
using Source.Core.Audio;
using Source.Core.Scenes;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
    public sealed class ModeIntroView : SYBEVANBehaviour
    {
        private static readonly int ShowParam = Animator.StringToHash("Show");

        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private Image _modeIcon;
        [SerializeField] private Image[] _tintedImages;
        [SerializeField] private Animator _animator;
        /// <summary>
        /// Delay after any scene load before the card appears; the intro's total time is this plus
        /// AnimDuration, 4.3 seconds with the defaults.
        /// </summary>
        [SerializeField] private float IdleDuration = 1.4f;
        [SerializeField] private float AnimDuration = 2.9f;

        private float _showTime;
        private SYBEVANCoroutine _coroutine;
        private AudioEvent _sfxAudio;
        private AudioEvent _voAudio;

        [Inject] private ICoroutine Coroutine { get; set; }
        [Inject] private IAudioService AudioService { get; set; }
        [Inject] private ISceneLoader SceneLoader { get; set; }
        
        /// <summary>
        /// True from Show until IdleDuration plus AnimDuration has passed after any scene load
        /// finishes; time spent waiting for a scene load is not counted towards these durations.
        /// </summary>
        public bool IsPlaying => (_coroutine != null && _coroutine.IsRunning) || Time.time < _showTime + IdleDuration + AnimDuration;

        public void Init(AudioEvent sfxAudio, AudioEvent voAudio, Sprite modeSprite, Color modeColor, string title, string description)
        {
            _sfxAudio = sfxAudio;
            _voAudio = voAudio;

            if (_titleText != null)
            {
                _titleText.text = title;
            }

            if (_descriptionText != null)
            {
                _descriptionText.text = description;
            }

            if (_modeIcon != null)
            {
                _modeIcon.sprite = modeSprite;
            }

            // Each tinted image takes the mode colour's RGB but keeps its own alpha, so an image
            // at alpha 0.5 tinted with opaque red becomes red at 0.5.
            for (int i = 0; i < _tintedImages.Length; i++)
            {
                float alpha = _tintedImages[i].color.a;
                modeColor.a = alpha;

                _tintedImages[i].color = modeColor;
            }

            gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_coroutine != null && _coroutine.IsRunning)
            {
                _coroutine.Stop();
            }
        }
        
        public void Show()
        {
            // Set here so IsPlaying is true at once; ShowInternal sets it again once loading ends.
            _showTime = Time.time;
            _coroutine = Coroutine.SYBEVANStartCoroutine(ShowInternal());
        }

        private IEnumerator ShowInternal()
        {
            // Checks once per frame until no scene load is in progress.
            while (SceneLoader.IsLoading)
            {
                yield return null;
            }

            _showTime = Time.time;
            yield return new WaitForSeconds(IdleDuration);

            gameObject.SetActive(true);
            AudioService.Play(_sfxAudio);
            AudioService.Play(_voAudio);

            if (_animator != null)
            {
                _animator.SetTrigger(ShowParam);
            }
        }
    }
}
