/*
 * Tracks one requested playback and reports its completion to whoever registered a played
 * callback. Play binds a pooled PoolableAudioSource to the event and registers a finished handler
 * on it. It then either asks the resource service for the clip, so that the loaded callback starts
 * the source later, or hands the source a null clip straight away. PoolableAudioSource applies the
 * event's source settings, waits out any delay in Update, and follows a transform or a fixed
 * position. It invokes its finished handler when elapsed time reaches the clip length, and that
 * handler chains into this class's played callback. Release on each object clears its per-play
 * state and links before reuse.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection.Factories;
using Source.Core.BitMasking;
using Source.Core.ResourceServices;
using Source.Game.Data;
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;
using UnityEngine.Audio;

namespace Source.Core.Audio
{
    /// <summary>
    /// An internal tracking class that is used to route events back to the AudioHandler system.
    /// </summary>
    public sealed class InternalAudioEvent : Poolable
    {
        /// <summary>
        /// Single subscriber invoked with this instance when the bound source reports it finished;
        /// RegisterPlayedCallback replaces it rather than adding to it.
        /// </summary>
        private AudioEventPlayedHandler _eventPlayedCallback;
        
        private AudioEvent _event;
        /// <summary>
        /// Created once per instance and reset to zero with size 8 on Release, so a reused instance
        /// starts with no bits set.
        /// </summary>
        private IBitMask _bitMask;
        
        /// <summary>
        /// Assigned only by Play; PlayAgain and OnAudioClipLoaded use whatever source Play last
        /// bound.
        /// </summary>
        private PoolableAudioSource _source;
        private AssetReference _audioClip;
        
        private bool _finished;
        private int _lastClipPlayed;
        
        /// <summary>
        /// This and _positionToFollow are copied onto the source only inside Play and PlayAgain, so
        /// set them before calling either; later changes are not forwarded.
        /// </summary>
        private Transform _transformToFollow;
        private Vector3 _positionToFollow;

        private AudioMixerGroup _currentAudioMixerGroup;
        private AudioSourceFinishedHandler _sourceFinishedHandler;
        private IResourceService _resourceService;
        private AssetLoadedHandler<AudioClip> _audioClipLoaded;

        public InternalAudioEvent(IResourceService resourceService)
        {
            _bitMask = new BitMask();
            _resourceService = resourceService;
            // The method groups are converted once here, so every registration with a source and
            // every asset request reuses the same delegate instead of allocating a new one per
            // play.
            _sourceFinishedHandler = OnSourceFinishPlaying;
            _audioClipLoaded = OnAudioClipLoaded;
        }

        public AudioEvent AudioEvent
        {
            get { return _event; }
        }

        public IBitMask UniquelyPlayed
        {
            get { return _bitMask; }
        }

        public bool Finished
        {
            get { return _finished; }
        }

        public PoolableAudioSource AudioSource
        {
            get { return _source; }
        }

        public int LastClipPlayed
        {
            get { return _lastClipPlayed; }
            set { _lastClipPlayed = value; }
        }

        public Transform TransformToFollow
        {
            get { return _transformToFollow; }
            set { _transformToFollow = value; }
        }

        public Vector3 PositionToFollow
        {
            get { return _positionToFollow; }
            set { _positionToFollow = value; }
        }

        public AudioMixerGroup CurrentAudioMixerGroup
        {
            get { return _currentAudioMixerGroup; }
        }

        public int UDID { get; set; }

        /// <summary>
        /// Detaches from the source first, so a source that is still running cannot call back into
        /// this instance once it has been recycled, then clears the per-play fields.
        /// </summary>
        public override void Release()
        {
            base.Release();

            if (_source != null)
            {
                _source.UnregisterPlayback();
            }

            if (_bitMask != null)
            {
                // Zeroes the mask and restores its 8-bit size.
                _bitMask.Reset(0, 8);
            }

            _source = null;
            _event = null;
            _lastClipPlayed = 0;
            _positionToFollow = Vector3.zero;
            _transformToFollow = null;
            _currentAudioMixerGroup = null;
            _finished = false;
            UDID = 0;

            return;
        }

        /// <summary>
        /// Replays on the source and event bound by an earlier Play; the finished handler
        /// registered there stays in effect, so this call must come after Play and before Release,
        /// which sets _source to null.
        /// </summary>
        public void PlayAgain(AssetReference clip, bool finished, AudioMixerGroup mixerGroup)
        {
            _audioClip = clip;
            _finished = finished;
            _currentAudioMixerGroup = mixerGroup;
            _active = true;

            _source.TransformToFollow = _transformToFollow;
            _source.PositionToFollow = _positionToFollow;

            // A valid reference sends playback down the asynchronous path: the resource service
            // later delivers the clip to OnAudioClipLoaded, which starts the source.
            if (_audioClip.IsValid(true))
            {
                _resourceService.GetAsset(_audioClip, _audioClipLoaded);

                //We wait for the clip to finish loading.
                return;
            }

            //Otherwise, we're free to play wherever we are.
            _source.Play(_event, null, _currentAudioMixerGroup);
        }

        /// <summary>
        /// Example: with an invalid clip reference, the source receives a null clip, immediately
        /// calls its finished handler, and OnSourceFinishPlaying forwards this to the played
        /// callback before this call returns.
        /// </summary>
        public void Play(AssetReference clip, PoolableAudioSource source, AudioEvent audioEvent, bool finished,
            AudioMixerGroup mixerGroup)
        {
            _event = audioEvent;
            _source = source;
            _audioClip = clip;
            _finished = finished;
            _currentAudioMixerGroup = mixerGroup;
            _active = true;

            // Must come before any _source.Play call, because the null-clip path reports
            // completion synchronously and would find no handler to call.
            _source.RegisterPlayback(_sourceFinishedHandler);
            _source.TransformToFollow = _transformToFollow;
            _source.PositionToFollow = _positionToFollow;

            if (_audioClip.IsValid(true))
            {
                _resourceService.GetAsset(_audioClip, _audioClipLoaded);

                //We wait for the clip to finish loading.
                return;
            }

            //Otherwise, we're free to play wherever we are.
            _source.Play(_event, null, _currentAudioMixerGroup);
        }

        public void RegisterPlayedCallback(AudioEventPlayedHandler handler)
        {
            _eventPlayedCallback = handler;
        }

        public void UnregisterPlayedCallback()
        {
            _eventPlayedCallback = null;
        }

        private void FireEvent()
        {
            if (_eventPlayedCallback == null)
            {
                return;
            }

            // Passes this instance so one handler can serve many events and tell them apart.
            _eventPlayedCallback(this);
        }

        private void OnSourceFinishPlaying()
        {
            FireEvent();
        }

        private void OnAudioClipLoaded(AudioClip audioClip, bool loaded)
        {
            // After Release both fields are null, so a load that completes late starts nothing; a
            // null clip makes the source report finished instead of playing.
            if (_source != null && _event != null)
            {
                _source.Play(_event, audioClip, _currentAudioMixerGroup);
            }
        }
    }

    /// <summary>
    /// A poolable audio source that plays audio clips.
    /// </summary>
    public sealed class PoolableAudioSource : SYBEVANBehaviour, IPoolable
    {
        /// <summary>
        /// Must be assigned in the inspector; Awake only logs its absence, while Update, Play and
        /// Stop use it directly.
        /// </summary>
        [SerializeField]
        private AudioSource _source;

        /// <summary>
        /// Seconds counted only after the delay has elapsed; compared against _playTime, the clip
        /// length.
        /// </summary>
        private float _currentTime;
        private float _playTime;
        /// <summary>
        /// Seconds since Play; compared with _delay to decide when to start the AudioSource.
        /// </summary>
        private float _currentDelayTime;
        private float _delay;
        /// <summary>
        /// Set once the AudioSource has been told to play, so Update starts it only once per
        /// playback.
        /// </summary>
        private bool _playing;

        private Transform _transformToFollow;
        private Vector3 _positionToFollow;
        /// <summary>
        /// Kept in step by the TransformToFollow setter; it chooses between tracking a transform
        /// and placing the source at a fixed position.
        /// </summary>
        private bool _hasTransformToFollow;

        private AudioSourceFinishedHandler _sourceFinishedCallback;
        private bool _finished;
        private bool _active;

        /// <summary>
        /// The source the emitter is following.
        /// </summary>
        public Transform TransformToFollow
        {
            get { return _transformToFollow; }
            set
            {
                _transformToFollow = value;
                _hasTransformToFollow = value != null;
            }
        }

        /// <summary>
        /// The current position of the emitter.
        /// </summary>
        public Vector3 PositionToFollow
        {
            get { return _positionToFollow; }
            set { _positionToFollow = value; }
        }

        /// <summary>
        /// Whether or not the audio emitter is currently active, playing, waiting, etc.
        /// </summary>
        public bool Active
        {
            get { return _active; }
        }

        protected override void Awake()
        {
            base.Awake();

            if(_source == null)
            {
                LogError("Audio source reference is not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Does nothing while the AudioSource is disabled, as it is after Release until the next
        /// Play. Example: with a 0.5 s delay and a 2 s clip, playback starts on the first frame
        /// where accumulated time reaches 0.5 s, and the finished handler runs on every frame after
        /// a further 2 s have been counted.
        /// </summary>
        public void Update()
        {
            if (!_source.enabled)
            {
                return;
            }
            
            _currentDelayTime += Time.deltaTime;

            if (_currentDelayTime >= _delay)
            {
                if (!_playing)
                {
                    _playing = true;
                    _source.Play();
                }

                _currentTime += Time.deltaTime;
                if (_currentTime >= _playTime)
                {
                    FireEvent();
                }
            }

            // Only a transform is tracked each frame; a fixed position is applied once, in Play.
            if (_hasTransformToFollow && _transformToFollow != null)
            {
                _transform.position = _transformToFollow.position;
            }
        }

        public void Create()
        {
            _active = true;
        }

        public void Release()
        {
            _playing = false;
            _positionToFollow = Vector3.zero;
            _transformToFollow = null;
            _hasTransformToFollow = false;
            _active = false;

            _source.enabled = false;
            Stop();
        }

        /// <summary>
        /// Resets the audio emitter.
        /// </summary>
        public void Stop()
        {
            _playing = false;
            if (_source.enabled)
            {
                _source.clip = null;
                _source.outputAudioMixerGroup = null;
                
                _source.Stop();
            }
        }

        /// <summary>
        /// Prepares the audio emitter for playing and plays the clip associated with the given AudioEvent if neither are null.
        /// </summary>
        /// <param name="audioEvent">The event containing the settings to play the clip with.</param>
        /// <param name="clip">The clip to play.</param>
        /// <param name="audioMixerGroup">The mixer group to play with.</param>
        public void Play(AudioEvent audioEvent, AudioClip clip, AudioMixerGroup audioMixerGroup)
        {
            // A missing event or clip plays nothing, and the else branch reports finished at once
            // so the owner is not left waiting.
            if (audioEvent != null && clip != null)
            {
                AudioSourceParams sourceParams = audioEvent.AudioSourceParams;

                // The clip length in seconds becomes the threshold at which Update reports
                // finished.
                _playTime = clip.length;
                _currentTime = 0f;
                _currentDelayTime = 0f;
                // Reset so that, with no source params, the clip plays immediately.
                _delay = 0f;
                _playing = false;
                _active = true;

                _source.enabled = true;

                // Either flag makes the AudioSource loop.
                _source.loop = audioEvent.Loop || audioEvent.ModeType == AudioModeType.Loopable;

                //Assign the AudioSource as needed.
                _source.clip = clip;
                _source.outputAudioMixerGroup = audioMixerGroup;

                if (sourceParams != null)
                {
                    // With RandomDelay set, Random.Range picks a float between MinDelay and
                    // MaxDelay; for example, 0.1 and 0.3 yield a delay within that range, and
                    // Update starts the source once the delay has elapsed.
                    _delay = (sourceParams.RandomDelay)
                    ? Random.Range(sourceParams.MinDelay, sourceParams.MaxDelay)
                    : sourceParams.Delay;

                    _source.priority = sourceParams.Priority;

                    _source.volume = (sourceParams.RandomVolume)
                        ? Random.Range(sourceParams.MinVolume, sourceParams.MaxVolume)
                        : sourceParams.Volume;

                    _source.pitch = (sourceParams.RandomPitch)
                        ? Random.Range(sourceParams.MinPitch, sourceParams.MaxPitch)
                        : sourceParams.Pitch;

                    _source.panStereo = sourceParams.StereoPan;
                    _source.spatialBlend = sourceParams.SpatialBlend;
                    _source.reverbZoneMix = sourceParams.ReverbZoneMix;
                    _source.dopplerLevel = sourceParams.DopplerLevel;

                    _source.rolloffMode = sourceParams.VolumeRolloff;
                    _source.minDistance = sourceParams.MinDistance;
                    _source.maxDistance = sourceParams.MaxDistance;
                } 

                // If the followed transform has been destroyed, the position is left where it was.
                if (_hasTransformToFollow)
                {
                    if (_transformToFollow != null)
                    {
                        _transform.position = _transformToFollow.position;
                    }
                }
                else
                {
                    _transform.position = _positionToFollow;
                }

                // Only an exact zero delay plays here; any positive delay is left to Update, which
                // counts it down.
                if (_delay == 0f)
                {
                    _playing = true;

                    // A looping source that is already playing is not restarted, so replaying a
                    // loop on the same source continues it without a restart.
                    if (!_source.loop || !_source.isPlaying)
                    {
                        _source.Play();
                    }
                }
            }
            else
            {
                FireEvent();
            }

            return;
        }

        /// <summary>
        /// A single handler slot: InternalAudioEvent.Play fills it and InternalAudioEvent.Release
        /// empties it.
        /// </summary>
        public void RegisterPlayback(AudioSourceFinishedHandler handler)
        {
            _sourceFinishedCallback = handler;
        }

        public void UnregisterPlayback()
        {
            _sourceFinishedCallback = null;
        }

        private void FireEvent()
        {
            if (_sourceFinishedCallback == null)
            {
                return;
            }

            _sourceFinishedCallback();
        }
    }
}
