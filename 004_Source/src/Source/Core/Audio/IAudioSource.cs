/*
 * Contract for a ticked, initialized audio source that follows a transform or a position and plays
 * a clip for an event through a mixer group. Handlers of type AudioSourceFinishedHandler can be
 * registered and unregistered on it.
 */
using UnityEngine;
using UnityEngine.Audio;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;

namespace Source.Core.Audio
{
    public interface IAudioSource : ITickable, IInitialize
    {
        Transform TransformToFollow { get; set; }
        Vector3 PositionToFollow { get; set; }

        void Play(IAudioEvent audioEvent, AudioClip clip, AudioMixerGroup audioMixerGroup);
        void Stop();

        void RegisterPlayback(AudioSourceFinishedHandler handler);
        void UnregisterPlayback(AudioSourceFinishedHandler handler);
    }
}
