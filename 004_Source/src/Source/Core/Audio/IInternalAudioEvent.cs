/*
 * Poolable, playing instance of an audio event that ties an IAudioEvent to the IAudioSource
 * playing it and exposes playback state such as the last clip index, follow targets, mixer group
 * and an ID. Unlike Play, PlayAgain takes no source or event argument.
 */
using UnityEngine;
using UnityEngine.Audio;
using Source.Core.BitMasking;
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Core.Audio
{
    public interface IInternalAudioEvent : IPoolable
    {
        void Play(AudioClip clip, IAudioSource source, IAudioEvent audioEvent, bool finished, AudioMixerGroup mixerGroup);
        void PlayAgain(AudioClip clip, bool finished, AudioMixerGroup mixerGroup);

        void RegisterPlayed(AudioEventPlayedHandler handler);
        void UnregisterPlayed(AudioEventPlayedHandler handler);

        IAudioEvent AudioEvent { get; }
        IBitMask UniquelyPlayed { get; }
        bool Finished { get; }
        IAudioSource AudioSource { get; }
        int LastClipPlayed { get; set; }
        Transform TransformToFollow { get; set; }
        Vector3 PositionToFollow { get; set; }
        AudioMixerGroup CurrentAudioMixerGroup { get; }
        int UDID { get; set; }
    }
}
