/*
 * Contract for game audio. Play takes an AudioEvent that follows either a transform or a fixed
 * position and returns an int ID, which Stop uses to end that sound, while StopAll ends every
 * instance of an event. The service also sets the VO, music and sound effect volumes and the
 * low-health filter.
 */
using System;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using UnityEngine.Audio;

namespace Source.Core.Audio
{
    public interface IAudioService : IDisposable
    {
        AudioListener AudioListener{ get; }
        AudioSettingsData AudioVolumes { get; }

        /// <summary>
        /// transformToFollow defaults to null and isLocalPlayerOutput to false.
        /// </summary>
        int Play(AudioEvent audioEvent, Transform transformToFollow = null, bool isLocalPlayerOutput = false);
        int Play(AudioEvent audioEvent, Vector3 positionToFollow, bool isLocalPlayerOutput = false);
        void Stop(int id);
        void StopAll(AudioEvent audioEvent);

        bool IsPlaying(string name);

        void SetVOVolume(float value);
        void SetMusicVolume(float value);
        void SetSoundEffectVolume(float value);
        /// <summary>
        /// Takes a health percentage, not a filter value; the mapping is left to the
        /// implementation.
        /// </summary>
        void SetLowHealthFilter(float healthPercentage);
    }
}
