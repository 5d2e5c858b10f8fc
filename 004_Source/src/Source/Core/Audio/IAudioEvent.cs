/*
 * Read-only description of an audio event: its mode and type, looping, output names, candidate
 * clips, source parameters and source limit.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Source.Core.Audio
{
    public interface IAudioEvent
    {
        AudioModeType ModeType { get; }
        AudioEventType EventType { get; }
        bool Loop { get; }
        string Output { get; }
        string LocalOutput { get; }
        List<AudioClip> Clips { get; }
        string Notes { get; }
        AudioSourceParams AudioSourceParams { get; }
        int MaxSources {get;}
    }
}
