/*
 * Drives a player's jetpack visuals and sound: a looping jetpack particle system, a one-shot dodge
 * burst, a Wake trail, and audio played through the injected audio service. Initialize captures
 * the dodge effect's start colour and clears everything, and it must run before SetTranslucent,
 * which builds its tint from that captured colour. Display switches the thrust on or off only when
 * the requested state differs from the last one, starting or stopping a single audio handle
 * alongside it. ClearJetPack wipes live particles and the wake, while ShowJetpackEffect only
 * starts or stops emission.
 */
using UnityEngine;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;

namespace Source.Game.VisualEffects.Player
{
    public sealed class JetpackEffect : SYBEVANBehaviour, IInitialize
    {
        #region Fields
        /// <summary>
        /// Start colour of the dodge effect, captured in Initialize. When translucency is off,
        /// SetTranslucent applies it to both particle systems, so the jetpack effect also takes the
        /// dodge colour.
        /// </summary>
        private ParticleSystem.MinMaxGradient _originalColor = default;
        private bool _showing;
        #endregion Fields
        #region Serialized Fields
        /// <summary>
        /// Alpha used for particles and the wake while translucent. Turning translucency off
        /// restores the original colour and a wake alpha of 1.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f)] private float _invisibleAlpha = 0.7f;
        
        [SerializeField] private ParticleSystem _jetpackEffect;
        [SerializeField] private ParticleSystem _dodgeEffect;

        [SerializeField] private AudioEvent _localPlayerJetpackAudio;
        [SerializeField] private AudioEvent _enemyJetpackAudio;
        [SerializeField] private AudioEvent _dodgeAudio;

        [SerializeField] private Wake _wake;
        #endregion Serialized Fields
        #region Private Fields
        /// <summary>
        /// Handle returned by AudioService.Play for the looping thrust sound, or -1 when none is
        /// playing, so Display keeps at most one such sound alive.
        /// </summary>
        private int _jetpackAudioID = -1;
        #endregion Private Fields
        #region Properties
        #region Injected Properties
        [Inject] private IAudioService AudioService { get; set; }
        #endregion Injected Properties
        #endregion Properties

        #region Helper Methods
        public void Initialize()
        {
            if (_dodgeEffect != null)
            {
                _originalColor = _dodgeEffect.main.startColor;
            }

            ClearJetPack();
        }

        public void Display(bool show, bool isLocalPlayer)
        {
            // Repeated calls with the same value are ignored, so audio is started or stopped once
            // per transition.
            if (_showing != show)
            {
                _showing = show;

                if (show)
                {
                    ShowJetpackEffect(true);

                    if (_jetpackAudioID == -1)
                    {
                        if (isLocalPlayer)
                        {
                            // Local and remote players use different audio events, and the third
                            // Play argument follows isLocalPlayer, as in PlayDodgeEffect.
                            _jetpackAudioID = AudioService.Play(_localPlayerJetpackAudio, _transform, true);
                        }
                        else
                        {
                            _jetpackAudioID = AudioService.Play(_enemyJetpackAudio, _transform, false);
                        }
                    }
                }
                else
                {
                    ShowJetpackEffect(false);
                    if (_jetpackAudioID != -1)
                    {
                        // The handle goes back to -1 after stopping, so the next show starts a
                        // fresh sound.
                        AudioService.Stop(_jetpackAudioID);
                        _jetpackAudioID = -1;
                    }
                }
            }
        }

        public void SetTranslucent(bool enabled)
        {
            // The translucent tint keeps the captured colour's RGB and replaces only its alpha,
            // which is 0.7 by default.
            Color c = _originalColor.color;
            c.a = _invisibleAlpha;

            if (_dodgeEffect != null)
            {
                var main = _dodgeEffect.main;
                main.startColor = (enabled) ? c : _originalColor;
            }

            if (_jetpackEffect != null)
            {
                var main = _jetpackEffect.main;
                main.startColor = (enabled) ? c : _originalColor;
            }

            if (_wake != null)
            {
                _wake.alpha = (enabled) ? _invisibleAlpha : 1.0f;
            }
        }

        public void ClearJetPack()
        {
            if (_dodgeEffect != null)
            {
                // StopEmittingAndClear, applied to children too, removes particles already in
                // flight, unlike the plain Stop in ShowJetpackEffect, which lets them finish.
                _dodgeEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            if (_jetpackEffect != null)
            {
                _jetpackEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            if (_wake != null)
            {
                _wake.Clear();
            }
        }

        public void PlayDodgeEffect(bool isLocalPlayer)
        {
            if (_dodgeEffect != null)
            {
                _dodgeEffect.Play();
            }

            // The dodge sound's handle is not kept, so it is never stopped here.
            AudioService.Play(_dodgeAudio, _transform, isLocalPlayer);
        }

        public void ShowJetpackEffect(bool show)
        {
            if (_wake != null)
            {
                _wake.Emit(show);
            }

            if (_jetpackEffect != null)
            {
                if (show)
                {
                    _jetpackEffect.Play();
                }
                else
                {
                    _jetpackEffect.Stop();
                }
            }
        }

        #endregion Helper Methods
    }
}
