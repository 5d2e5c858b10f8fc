/*
 * Binds three volume sliders to the audio service. Initialize loads the saved volumes into the
 * sliders and subscribes to their changes, and each change goes straight to the matching volume
 * setter. Releasing the voice-over or sound-effect slider plays a sample event so the player hears
 * the new level. The previous sample of that kind is stopped first. OnDestroy unsubscribes, stops
 * any sample still tracked and drops the service.
 */
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class AudioSettingsView : SYBEVAN.SYBEVANBehaviour, IInitialize
    {
        private IAudioService _audioService;
        /// <summary>
        /// Handles returned by Play for the current voice-over and sound-effect samples. -1 means
        /// none has been started.
        /// </summary>
        private int _voAudioID;
        private int _sfxAudioID;

        [SerializeField]
        private DescriptiveSlider _musicSlider;

        [SerializeField]
        private DescriptiveSlider _voiceOverSlider;

        [SerializeField]
        private DescriptiveSlider _soundEffectsSlider;

        [SerializeField]
        private AudioEvent _VOEvent;

        [SerializeField]
        private AudioEvent _sfxEvent;

        [Inject]
        private IAudioService AudioService
        {
            set { _audioService = value; }
        }

        public void Initialize()
        {
            AudioSettingsData settingData = null;
            // Both handles start at -1, which the release handlers and OnDestroy read as "no
            // sample to stop".
            _voAudioID = -1;
            _sfxAudioID = -1;

            if (_audioService != null)
            {
                settingData = _audioService.AudioVolumes;
            }
            else
            {
                LogError($"{nameof(_audioService)} is not valid!");
            }

            // Each slider's value is set before its handler is attached, so loading the saved
            // volume does not go back through OnMusicValueChanged.
            if (_musicSlider != null)
            {
                _musicSlider.Value = settingData.MusicVolume;
                _musicSlider.ValueChanged += OnMusicValueChanged;
            }
            else
            {
                LogError($"{nameof(_musicSlider)} is not set in the inspector!");
            }

            // Voice-over and sound effects also listen for release, while music has no release
            // sample.
            if (_voiceOverSlider != null)
            {
                _voiceOverSlider.Value = settingData.VOVolume;
                _voiceOverSlider.ValueChanged += OnVOChanged;
                _voiceOverSlider.SliderReleased += OnVOSliderReleased;
            }
            else
            {
                LogError($"{nameof(_voiceOverSlider)} is not set in the inspector!");
            }

            if (_soundEffectsSlider != null)
            {
                _soundEffectsSlider.Value = settingData.SFXVolume;
                _soundEffectsSlider.ValueChanged += OnSFXValueChanged;
                _soundEffectsSlider.SliderReleased += OnSFXSliderReleased;
            }
            else
            {
                LogError($"{nameof(_soundEffectsSlider)} is not set in the inspector!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_musicSlider != null)
            {
                _musicSlider.ValueChanged -= OnMusicValueChanged;
            }

            if (_voiceOverSlider != null)
            {
                _voiceOverSlider.ValueChanged -= OnVOChanged;
                _voiceOverSlider.SliderReleased -= OnVOSliderReleased;
            }

            if (_soundEffectsSlider != null)
            {
                _soundEffectsSlider.ValueChanged -= OnSFXValueChanged;
                _soundEffectsSlider.SliderReleased -= OnSFXSliderReleased;
            }

            // Stops samples that may still be playing when the view is destroyed.
            if(_sfxAudioID != -1)
            {
                _audioService.Stop(_sfxAudioID);
            }

            if(_voAudioID != -1)
            {
                _audioService.Stop(_voAudioID);
            }

            _audioService = null;
        }

        /// <summary>
        /// Every value change is forwarded at once, so the volume follows the slider while it is
        /// dragged.
        /// </summary>
        private void OnMusicValueChanged(float value)
        {
            _audioService.SetMusicVolume(value);
        }

        private void OnVOChanged(float value)
        {
            _audioService.SetVOVolume(value);
        }

        private void OnSFXValueChanged(float value)
        {
            _audioService.SetSoundEffectVolume(value);
        }

        /// <summary>
        /// Each release restarts the sample by stopping the old handle and storing the new one, so
        /// only one sound-effect sample is ever tracked.
        /// </summary>
        private void OnSFXSliderReleased()
        {
            if(_sfxAudioID != -1)
            {
                _audioService.Stop(_sfxAudioID);
            }

            _sfxAudioID = _audioService.Play(_sfxEvent);
        }

        /// <summary>
        /// Same restart pattern as the sound-effect slider, using _voAudioID and _VOEvent.
        /// </summary>
        private void OnVOSliderReleased()
        {
            if(_voAudioID != -1)
            {
                _audioService.Stop(_voAudioID);
            }

            _voAudioID = _audioService.Play(_VOEvent);
        }
    }
}
