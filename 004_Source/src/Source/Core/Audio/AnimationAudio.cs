/*
 * Forwards Play and Stop requests for an AudioEvent to the injected IAudioService.
 */
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Core.Audio
{
    /// <summary>
    /// Fire and forget, not tied to the emitter. Useful for animations.
    /// </summary>
    public sealed class AnimationAudio : SYBEVAN.SYBEVANBehaviour, IInitialize
    {
        private IAudioService _audioService;

        /// <summary>
        /// Filled in by the dependency injection container through the Inject attribute rather than
        /// set in code here.
        /// </summary>
        [Inject]
        public IAudioService AudioService { get { return _audioService; } set { _audioService = value; } }

        public void Initialize()
        {
            // Initialize only logs the missing service; Play and Stop then silently do nothing
            // instead of throwing.
            if (_audioService == null)
            {
                _logger.LogError(
                    "Audio trigger has no GameObjectContext.  You must have a game object context attached, with the audio trigger in the Components list in order for it to play.");
            }
        }

        public void Play(AudioEvent audioEvent)
        {
            if (_audioService != null)
            {
                _audioService.Play(audioEvent, null, false);
            }
        }

        public void Stop(AudioEvent audioEvent)
        {
            if (_audioService != null)
            {
                _audioService.StopAll(audioEvent);
            }
        }
    }
}
