/*
 * Shared audio constants, delegates and enums: negative sentinel IDs, the source pool size,
 * parameter name strings, playback modes and trigger points.
 */
namespace Source.Core.Audio
{
    public static class AudioConstants
    {
        /// <summary>
        /// The three sentinels are distinct negatives (-1, -2, -3), so they cannot collide with any
        /// non-negative ID.
        /// </summary>
        public const int InvalidID = -1;
        public const int DuplicateAudioEvent = -2;
        public const int MaxAudioSourceLimit = -3;
        public const int AudioSourcePoolCount = 64;

        public const string MusicVolumeParam = "MusicVolume";
        public const string SFXVolumeParam = "SFXVolume";
        public const string VOVolumeParam = "VOVolume";
        public const string LowHealthFilter = "LowHealthFilter";
    }

    /// <summary>
    /// Receives the InternalAudioEvent that was played.
    /// </summary>
    public delegate void AudioEventPlayedHandler(InternalAudioEvent source);

    public enum AudioModeType
    {
        Random,
        RandomlyUnique,
        Sequence,
        Loopable,
        Simultaneously
    }

    public delegate void AudioSourceFinishedHandler();

    public enum AudioTriggerType
    {
    	None,
    	OnAwake,
    	OnEnable,
    	OnDisable,
    	OnDestory,
    	OnStart
    }
}
