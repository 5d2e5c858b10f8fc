/*
 * Plays configured audio events by pairing a pooled audio source with a pooled internal event
 * record, and tracks each pair in a dictionary under an increasing integer id. The public Play
 * overloads feed a private Play that picks clips by the event's mode type, creates pairs through
 * SpawnEvent and returns the id or a negative code. When an internal event reports back through
 * the registered callback, the service either calls PlayAgain to choose its next clip by the same
 * mode rules or returns it to both pools. Stop and StopAll end events, and StopAll also runs when
 * the gameplay scene is left or the application reloads. The volume setters map a 0–100 percentage
 * through an attenuation curve onto exposed mixer parameters and store it in the user settings.
 */
using System;
using System.Collections.Generic;
using SYBEVAN.DependencyInjection.Factories;
using Source.Core.BitMasking;
using Source.Core.Connectivity;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.Util;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using UnityEngine.Audio;

namespace Source.Core.Audio
{
	public sealed class AudioService : IAudioService, IDisposable
	{
		#region MEMBERS

		private SYBEVAN.Logging.ISBMLog _logger;
		private IFactory<PoolableAudioSource> _audioFactory;
		private IFactory<InternalAudioEvent> _internalEventFactory;
		/// <summary>
		/// Live events keyed by id. Created only when the internal event factory exists, and Stop
		/// checks it for null before use.
		/// </summary>
		private Dictionary<int, InternalAudioEvent> _internalEvents;
		private AudioListener _audioListener;
		private ApplicationReloadSignal _applicationReloaded;
		/// <summary>
		/// Held in a field so that the same delegate instance is registered on every spawned event.
		/// </summary>
		private AudioEventPlayedHandler _played;
		private IResourceService _resourceService;
		private AudioMixer _audioMixer;
		private UserSettingsData _userSettings;
		private AnimationCurve _attenuationCurve;
		private ISceneLoader _sceneLoader;
		/// <summary>
		/// Together with _maxVolume, this is the output range of GetAttenuation. A curve value of 0
		/// maps to this value and 1 maps to _maxVolume.
		/// </summary>
		private float _muteVolume;
		private float _maxVolume;
		/// <summary>
		/// Pre-incremented in SpawnEvent, so the first id is 1 and ids are never reused. Negative
		/// results from Play are codes: -1 for failure, -2 for a sequence that is already tracked,
		/// -3 for the MaxSources limit.
		/// </summary>
		private int _udidGenerator;
		/// <summary>
		/// Scratch list shared by both StopAll overloads. Keys are gathered first and stopped
		/// afterwards, because Stop removes dictionary entries and that cannot happen while the
		/// dictionary is being enumerated.
		/// </summary>
		private List<int> _removeAudioEventHashList;
		/// <summary>
		/// Filled once in the constructor along with the parallel name array, so
		/// FindAudioMixerGroup matches names by index without querying the mixer on each play.
		/// </summary>
		private AudioMixerGroup[] _audioMixerGroups;
		private string[] _audioMixerGroupNames;

		#endregion //MEMBERS

		#region PROPERTIES

		public AudioListener AudioListener => _audioListener;
		public AudioSettingsData AudioVolumes => _userSettings.AudioSettingsData;

		#endregion //PROPERTIES

		#region IAUDIOSERVICEIMPLEMENTATION

		public AudioService(
			SYBEVAN.Logging.ISBMLog logger,
			IFactory<PoolableAudioSource> factory,
			IFactory<InternalAudioEvent> internalEventFactory,
			IResourceService resourceService,
			ApplicationReloadSignal applicationReloadSignal,
			AudioMixer audioMixer,
			UserSettingsData userSettingsData,
			AnimationCurve attenuationCurve,
			ISceneLoader sceneLoader,
			float muteVolume,
			float maxVolume)
		{
			_logger = logger;
			_audioFactory = factory;
			_internalEventFactory = internalEventFactory;
			_applicationReloaded = applicationReloadSignal;
			_played = OnFinishPlayingAudioEvent;
			_resourceService = resourceService;
			_userSettings = userSettingsData;
			_attenuationCurve = attenuationCurve;
			_muteVolume = muteVolume;
			_maxVolume = maxVolume;
			_audioMixer = audioMixer;
			_removeAudioEventHashList = new List<int>();
			_sceneLoader = sceneLoader;

			if (_audioFactory == null)
			{
				_logger.LogError("Audio factory not found!");
			}

			if (_internalEventFactory != null)
			{
				// Initial capacity of 50. The dictionary grows past that if more events are
				// tracked.
				_internalEvents = new Dictionary<int, InternalAudioEvent>(50);
			}
			else
			{
				_logger.LogError("Internal event factory not found!");
			}

			if (_applicationReloaded != null)
			{
				_applicationReloaded.Event += OnApplicationReloaded;
			}
			else
			{
				_logger.LogError("Application reload signal not found!");
			}

			if (_resourceService == null)
			{
				_logger.LogError("Resource service not found!");
			}

			if (_userSettings != null)
			{
				// Pushes the stored volume percentages into the mixer at startup.
				SetVolume();
			}
			else
			{
				_logger.LogError($"{nameof(_userSettings)} is not found!");
			}

			// Subscribed without a null check, unlike the dependencies above. Dispose unsubscribes
			// it.
			_sceneLoader.SceneChanged += OnSceneChanged;
			var gameObject = new GameObject("Audio Listener");
			// The listener's object survives scene loads and is destroyed only in Dispose.
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			_audioListener = gameObject.AddComponent<AudioListener>();

			// An empty search path matches every group in the mixer.
			_audioMixerGroups = _audioMixer.FindMatchingGroups(string.Empty);
			_audioMixerGroupNames = new string[_audioMixerGroups.Length];
			for (int i = 0; i < _audioMixerGroups.Length; ++i)
			{
				_audioMixerGroupNames[i] = _audioMixerGroups[i].name;
			}
		}

		/// <summary>
		/// Empties both pools, destroys the listener object, removes both subscriptions and drops
		/// references. After this, any method that touches _internalEvents or
		/// _removeAudioEventHashList meets null.
		/// </summary>
		public void Dispose()
		{
			if (_audioFactory != null)
			{
				_audioFactory.Clear();
			}

			if (_internalEventFactory != null)
			{
				_internalEventFactory.Clear();
			}

			if (_audioListener != null)
			{
				UnityEngine.Object.Destroy(_audioListener.gameObject);
			}

			if (_applicationReloaded != null)
			{
				_applicationReloaded.Event -= OnApplicationReloaded;
			}

			if (_internalEvents != null)
			{
				_internalEvents.Clear();
			}

			_sceneLoader.SceneChanged -= OnSceneChanged;
			_internalEvents = null;
			_resourceService = null;
			_userSettings = null;
			_audioMixer = null;
			_removeAudioEventHashList = null;
		}

		/// <summary>
		/// Returns a positive id on success. A null event returns -1 without logging, and only -1
		/// is logged as an error; -2 and -3 are returned silently.
		/// </summary>
		public int Play(AudioEvent audioEvent, Transform transformToFollow = null, bool isLocalPlayerOutput = false)
		{
			int hash = -1;
			if (audioEvent != null)
			{
				hash = Play(audioEvent, isLocalPlayerOutput, transformToFollow, Vector3.zero);
				if (hash == -1)
				{
					_logger.LogError("Unable to play audio event! Event: {0} Transform: {1} isLocalPlayer: {2}", audioEvent, transformToFollow, isLocalPlayerOutput);
				}
			}

			return hash;
		}

		/// <summary>
		/// Same as the transform overload, but follows a fixed world position and passes no
		/// transform.
		/// </summary>
		public int Play(AudioEvent audioEvent, Vector3 positionToFollow, bool isLocalPlayerOutput = false)
		{
			int hash = -1;
			if (audioEvent != null)
			{
				hash = Play(audioEvent, isLocalPlayerOutput, null, positionToFollow);
				if (hash == -1)
				{
					_logger.LogError("Unable to play audio event! Event: {0} positionToFollow: {1} isLocalPlayer: {2}", audioEvent, positionToFollow, isLocalPlayerOutput);
				}
			}

			return hash;
		}

		//Plays/creates a new InternalAudioEvent
		private int Play(AudioEvent audioEvent, bool isLocalPlayerOutput, Transform transformToFollow, Vector3 positionToFollow)
		{
			// Stays -1 when the factories are missing, the event has no clips, or the mode is
			// unhandled.
			int udid = -1;
			if (_audioFactory != null && audioEvent != null)
			{
				if (audioEvent.AudioClips != null && audioEvent.AudioClips.Count > 0 && _internalEventFactory != null)
				{
					AudioModeType type = audioEvent.ModeType;
					List<Game.Data.AssetReference> clips = audioEvent.AudioClips;
					Game.Data.AssetReference clipToPlay = Game.Data.AssetReference.Default;
					bool loop = audioEvent.Loop;
					InternalAudioEvent newEvent = null;
					// Only the Sequence case reads this. It is the first tracked event whose
					// AudioEvent is the same reference, whether or not it is active.
					InternalAudioEvent activeEvent = FindPlayingEvent(audioEvent);
					PoolableAudioSource source = null;
					// May be null when the output name is empty, "None" or unmatched.
					AudioMixerGroup mixerGroup = FindAudioMixerGroup(isLocalPlayerOutput, audioEvent);

					int clipCounts = clips.Count;
					// Counts every tracked event for this AudioEvent, including ones playing a
					// tail clip. For example, with MaxSources 3 and two tracked, a third play
					// succeeds and a fourth returns -3.
					int numPlaying = GetNumSourcesPlaying(audioEvent);
					int maxSources = audioEvent.MaxSources;

					switch (type)
					{
						// Starts with clip 0. PlayAgain then repeats clip 1, and Stop can switch
						// to clip 2. The final flag is false here, the same flag that PlayAgain
						// sets on a non-looping sequence's last clip.
						case AudioModeType.Loopable:
							if (numPlaying < maxSources)
							{
								clipToPlay = clips[0];
								udid = SpawnEvent(transformToFollow, positionToFollow, out newEvent, out source);
								newEvent.Play(clipToPlay, source, audioEvent, false, mixerGroup);
							}
							else
							{
								udid = -3;
							}

							break;
						case AudioModeType.Random:
							if (numPlaying < maxSources)
							{
								// The integer overload of Random.Range excludes its maximum, so
								// with 4 clips it yields 0 to 3.
								int randClipIndex = UnityEngine.Random.Range(0, clipCounts);
								if (randClipIndex >= 0 && randClipIndex < clipCounts)
								{
									clipToPlay = clips[randClipIndex];
									udid = SpawnEvent(transformToFollow, positionToFollow, out newEvent, out source);
									newEvent.Play(clipToPlay, source, audioEvent, !loop, mixerGroup);
								}
							}
							else
							{
								udid = -3;
							}

							break;
						// Records the chosen index in the new event's bitmask, so PlayAgain avoids
						// repeating it until every clip has played.
						case AudioModeType.RandomlyUnique:
							if (numPlaying < maxSources)
							{
								int clipIndex = UnityEngine.Random.Range(0, clipCounts);
								if (clipIndex >= 0 && clipIndex < clipCounts)
								{
									clipToPlay = clips[clipIndex];
									udid = SpawnEvent(transformToFollow, positionToFollow, out newEvent, out source);
									newEvent.Play(clipToPlay, source, audioEvent, !loop, mixerGroup);
								}
								else
								{
									_logger.LogError($"{nameof(AudioEvent)} {audioEvent.name} {nameof(clipIndex)} {clipIndex} is invalid. {nameof(clipCounts)}: {clipCounts}");
								}

								IBitMask uniquelyPlayed = newEvent?.UniquelyPlayed;
								uniquelyPlayed?.SetTrue(clipIndex);
							}
							else
							{
								udid = -3;
							}

							break;
						case AudioModeType.Sequence:
							//We will never play the sfx twice at once
							//We will only update these clips if they're already playing otherwise, if it's just one, play it directly
							if (activeEvent == null)
							{
								clipToPlay = clips[0];
								udid = SpawnEvent(transformToFollow, positionToFollow, out newEvent, out source);
								newEvent.Play(clipToPlay, source, audioEvent, clipCounts == 1, mixerGroup);
							}
							else
							{
								udid = -2;
							}

							break;
						case AudioModeType.Simultaneously:
							//We will always play these sounds, even if it's already playing
							for (int clipIndex = 0; clipIndex < clips.Count; ++clipIndex)
							{
								clipToPlay = clips[clipIndex];
								udid = SpawnEvent(transformToFollow, positionToFollow, out newEvent, out source);
								newEvent.Play(clipToPlay, source, audioEvent, !loop, mixerGroup);
								// Stored so that PlayAgain replays this same clip on this event.
								newEvent.LastClipPlayed = clipIndex;
							}
							break;
						default:
							_logger.LogError("No handling for AudioModeType " + type);
							break;
					}
				}
				else
				{
					_logger.LogError("Unable to play audio event! Event: {0}", audioEvent.Name);
				}
			}

			return udid;
		}

		/// <summary>
		/// Spawns a source and an event, wires the finish callback and follow target, then assigns
		/// the next id and tracks the event. For example, a generator value of 5 gives id 6. If the
		/// event pool returns null, the result is -1 and nothing is tracked.
		/// </summary>
		private int SpawnEvent(Transform transformToFollow, Vector3 positionToFollow, out InternalAudioEvent newEvent, out PoolableAudioSource source)
		{
			int hash = -1;
			source = _audioFactory.Spawn();
			newEvent = _internalEventFactory.Spawn();
			if (newEvent != null)
			{
				newEvent.RegisterPlayedCallback(_played);
				newEvent.TransformToFollow = transformToFollow;
				newEvent.PositionToFollow = positionToFollow;
				hash = ++_udidGenerator;
				newEvent.UDID = hash;
				_internalEvents.Add(hash, newEvent);
			}

			return hash;
		}

		/// <summary>
		/// Runs from the finish callback for an event that is not finished. It picks the next clip
		/// by mode, reuses the same event and source, and keeps the event's current mixer group.
		/// </summary>
		private void PlayAgain(InternalAudioEvent playingEvent)
		{
			if (playingEvent != null && _internalEventFactory != null)
			{
				AudioEvent audioEvent = playingEvent.AudioEvent;
				AudioModeType type = audioEvent.ModeType;
				List<Game.Data.AssetReference> clips = audioEvent.AudioClips;
				Game.Data.AssetReference clipToPlay = Game.Data.AssetReference.Default;
				bool loop = audioEvent.Loop;
				int clipCounts = clips.Count;

				switch (type)
				{
					case AudioModeType.Loopable:
						//We're only playing the ambience loop, no need to do the whole random/sequences stuff
						if (playingEvent != null && !playingEvent.Finished)
						{
							// Needs at least two clips. Clip 1 is replayed with the final flag
							// false, so it repeats until Stop switches to clip 2.
							if (1 < clipCounts)
							{
								clipToPlay = clips[1];
								playingEvent.PlayAgain(clipToPlay, false, playingEvent.CurrentAudioMixerGroup);
							}
							else
							{
								_logger.LogError("Attempting to play the loop sound for: {0} with a clipCount of: {1}", audioEvent.Name, clipCounts);
							}
						}

						break;
					case AudioModeType.Random:
						//Play another one of the random sequences
						int randClipIndex = UnityEngine.Random.Range(0, clipCounts);
						if (randClipIndex >= 0 && randClipIndex < clipCounts)
						{
							clipToPlay = clips[randClipIndex];
							playingEvent.PlayAgain(clipToPlay, !loop, playingEvent.CurrentAudioMixerGroup);
						}

						break;
					case AudioModeType.RandomlyUnique:
						if (playingEvent != null)
						{
							IBitMask uniquelyPlayed = playingEvent.UniquelyPlayed;
							if (uniquelyPlayed != null)
							{
								int nextIndex = 0;
								bool shouldReset = false;
								bool foundUniqueIndex = false;
								// A mask equal to 2^clipCounts - 1 means every clip has played.
								// For example, with 3 clips, 7 is binary 111.
								shouldReset = uniquelyPlayed.IntValue == (int)Mathf.Pow(2, clipCounts) - 1; //check if all have been played
								if (shouldReset)
								{
									uniquelyPlayed.Reset(0, 8);
								}

								// Keeps drawing until it finds an index whose bit is clear. For
								// example, with 3 clips and mask 101, only index 1 is accepted. It
								// relies on the full-mask check above to leave a clear bit.
								while (!foundUniqueIndex)
								{
									nextIndex = UnityEngine.Random.Range(0, clipCounts);
									if (!uniquelyPlayed.GetBit(nextIndex))
									{
										foundUniqueIndex = true;
										uniquelyPlayed.SetTrue(nextIndex);
										clipToPlay = clips[nextIndex];
									}
								}

								playingEvent.PlayAgain(clipToPlay, !loop, playingEvent.CurrentAudioMixerGroup);
							}
						}

						break;
					case AudioModeType.Sequence:
						//Play the next sequention in the sequence
						if (playingEvent != null && !playingEvent.Finished)
						{
							// Wraps around with modulo. With 3 clips and last index 2, the next
							// index is 0. The final flag is true only when the event does not loop
							// and the index is 2, so a looping sequence cycles indefinitely.
							int nextIndex = (playingEvent.LastClipPlayed + 1) % clips.Count;
							clipToPlay = clips[nextIndex];
							playingEvent.LastClipPlayed = nextIndex;
							playingEvent.PlayAgain(clipToPlay, !loop && nextIndex == clips.Count - 1, playingEvent.CurrentAudioMixerGroup);
						}

						break;
					case AudioModeType.Simultaneously:
						//Play the same, exact, simultaneous audio clip over and over
						if (playingEvent != null && playingEvent.LastClipPlayed < clipCounts)
						{
							clipToPlay = clips[playingEvent.LastClipPlayed];
							playingEvent.PlayAgain(clipToPlay, !loop, playingEvent.CurrentAudioMixerGroup);
						}

						break;
					default:
						_logger.LogError("No handling for AudioModeType " + type);
						break;
				}
			}
		}

		/// <summary>
		/// Unknown ids are ignored. A Loopable event with at least three clips is not released
		/// here; it stays tracked and plays clip 2 with the final flag true. Every other event is
		/// returned to the pools immediately.
		/// </summary>
		public void Stop(int id)
		{
			if (_internalEvents != null && _internalEvents.ContainsKey(id))
			{
				InternalAudioEvent audioEvent = _internalEvents[id];
				if (audioEvent != null)
				{
					var audioSettings = audioEvent.AudioEvent;
					if (audioSettings != null && audioSettings.ModeType == AudioModeType.Loopable && audioSettings.AudioClips != null && 2 < audioSettings.AudioClips.Count)
					{
						Game.Data.AssetReference clipToPlay = audioSettings.AudioClips[2];
						audioEvent.PlayAgain(clipToPlay, true, audioEvent.CurrentAudioMixerGroup);
					}
					else
					{
						ReleaseInternalAudioEvent(audioEvent);
					}
				}
			}
		}

		public void StopAll(AudioEvent audioEvent)
		{
			if (audioEvent != null)
			{
				// Collects every matching instance of the event, then stops each of them.
				foreach (KeyValuePair<int, InternalAudioEvent> audioEventPair in _internalEvents)
				{
					InternalAudioEvent internalAudioEvent = audioEventPair.Value;
					// Matches by Name rather than by reference, and skips inactive events.
					if (internalAudioEvent.Active && internalAudioEvent.AudioEvent.Name == audioEvent.Name)
					{
						_removeAudioEventHashList.Add(audioEventPair.Key);
					}
				}

				int count = _removeAudioEventHashList.Count;
				for (int i = 0; i < count; ++i)
				{
					int key = _removeAudioEventHashList[i];
					Stop(key);
				}

				_removeAudioEventHashList.Clear();
			}
		}

		/// <summary>
		/// Stops every active event. It uses UDID as the key, which matches the dictionary key
		/// because SpawnEvent stores each event under its UDID.
		/// </summary>
		private void StopAll()
		{
			foreach (KeyValuePair<int, InternalAudioEvent> audioEventPair in _internalEvents)
			{
				InternalAudioEvent internalAudioEvent = audioEventPair.Value;
				if (internalAudioEvent.Active)
				{
					_removeAudioEventHashList.Add(internalAudioEvent.UDID);
				}
			}

			int count = _removeAudioEventHashList.Count;
			for (int i = 0; i < count; ++i)
			{
				int key = _removeAudioEventHashList[i];
				Stop(key);
			}

			_removeAudioEventHashList.Clear();
		}

		/// <summary>
		/// Matches by AudioEvent name and ignores Active, so any tracked event counts, including
		/// one playing a Loopable tail clip.
		/// </summary>
		public bool IsPlaying(string type)
		{
			bool active = false;
			foreach (KeyValuePair<int, InternalAudioEvent> audioEventPair in _internalEvents)
			{
				InternalAudioEvent internalAudioEvent = audioEventPair.Value;
				if (internalAudioEvent.AudioEvent.Name == type)
				{
					active = true;
					break;
				}
			}

			return active;
		}

		private InternalAudioEvent FindPlayingEvent(AudioEvent audioEvent)
		{
			InternalAudioEvent foundEvent = null;
			foreach (KeyValuePair<int, InternalAudioEvent> audioEventPair in _internalEvents)
			{
				InternalAudioEvent internalAudioEvent = audioEventPair.Value;
				if (internalAudioEvent.AudioEvent == audioEvent)
				{
					foundEvent = internalAudioEvent;
					break;
				}
			}

			return foundEvent;
		}

		private int GetNumSourcesPlaying(AudioEvent audioEvent)
		{
			int count = 0;
			foreach (KeyValuePair<int, InternalAudioEvent> audioEventPair in _internalEvents)
			{
				InternalAudioEvent internalAudioEvent = audioEventPair.Value;
				if (internalAudioEvent.AudioEvent == audioEvent)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Does nothing unless both factories exist; in that case the event stays tracked.
		/// Otherwise it detaches the callback, removes the entry, and returns the source and the
		/// event to their pools.
		/// </summary>
		private void ReleaseInternalAudioEvent(InternalAudioEvent internalAudioEvent)
		{
			if (internalAudioEvent != null && _audioFactory != null && _internalEventFactory != null)
			{
				internalAudioEvent.UnregisterPlayedCallback();
				_internalEvents.Remove(internalAudioEvent.UDID);
				_audioFactory.Despawn(internalAudioEvent.AudioSource);
				_internalEventFactory.Despawn(internalAudioEvent);
			}
		}

		/// <summary>
		/// Each mixer parameter must be exposed on the mixer. Unity's SetFloat returns false when
		/// it is not, and that is what gets logged here.
		/// </summary>
		public void SetVolume()
		{
			AudioSettingsData audioData = _userSettings.AudioSettingsData;
			if (_audioMixer != null)
			{
				if (!_audioMixer.SetFloat("MusicVolume", GetAttenuation(audioData.MusicVolume)))
				{
					_logger.LogError($"Unable to set {nameof(audioData.MusicVolume)} Volume: {audioData.MusicVolume}");
				}

				if (!_audioMixer.SetFloat("VOVolume", GetAttenuation(audioData.VOVolume)))
				{
					_logger.LogError($"Unable to set {nameof(audioData.VOVolume)} Volume: {audioData.VOVolume}");
				}

				if (!_audioMixer.SetFloat("SFXVolume", GetAttenuation(audioData.SFXVolume)))
				{
					_logger.LogError($"Unable to set {nameof(audioData.SFXVolume)} Volume: {audioData.SFXVolume}");
				}
			}
		}

		/// <summary>
		/// The percentage is 0–100, so 50 becomes 0.5 before the curve is evaluated. The curve
		/// output is then passed to RemapNumber with a source range of 0–1 and a target range of
		/// _muteVolume to _maxVolume.
		/// </summary>
		private float GetAttenuation(float percentage)
		{
			float normalized = percentage * .01f;
			return MathUtility.RemapNumber(_attenuationCurve.Evaluate(normalized), 0, 1, _muteVolume, _maxVolume);
		}

		public void SetMusicVolume(float percentage)
		{
			if (_audioMixer != null && !_audioMixer.SetFloat("MusicVolume", GetAttenuation(percentage)))
			{
				_logger.LogError($"Unable to set MusicVolume Volume: {percentage}");
			}

			// Stored even when the mixer is null or SetFloat fails. The same holds in the VO and
			// SFX setters.
			_userSettings.AudioSettingsData.MusicVolume = percentage;
		}

		public void SetVOVolume(float percentage)
		{
			if (_audioMixer != null && !_audioMixer.SetFloat("VOVolume", GetAttenuation(percentage)))
			{
				_logger.LogError($"Unable to set VOVolume Volume: {percentage}");
			}

			_userSettings.AudioSettingsData.VOVolume = percentage;
		}

		public void SetSoundEffectVolume(float percentage)
		{
			if (_audioMixer != null && !_audioMixer.SetFloat("SFXVolume", GetAttenuation(percentage)))
			{
				_logger.LogError($"Unable to set SFXVolume Volume: {percentage}");
			}

			_userSettings.AudioSettingsData.SFXVolume = percentage;
		}

		/// <summary>
		/// Expects a 0–1 fraction, unlike the volume setters. 0.5 gives 11000, and 0.01 gives 220,
		/// which is clamped up to 600.
		/// </summary>
		public void SetLowHealthFilter(float healthPercentage)
		{
			if (_audioMixer != null && !_audioMixer.SetFloat("LowHealthFilter", Mathf.Clamp(healthPercentage * 22000, 600, 22000)))
			{
				_logger.LogError($"Unable to set LowHealthFilter Percentage: {healthPercentage}");
			}
		}
		#endregion //IAUDIOSERVICEIMPLEMENTATION

		#region PRIVATE METHODS

		/// <summary>
		/// Picks LocalOutput or Output. An empty name or "None" returns null without logging.
		/// Otherwise the first group with the same name is returned, or null with an error.
		/// </summary>
		private AudioMixerGroup FindAudioMixerGroup(bool localGroup, AudioEvent audioEvent)
		{
			AudioMixerGroup mixerGroup = null;
			string outputName = localGroup ? audioEvent.LocalOutput : audioEvent.Output;
			if (!string.IsNullOrEmpty(outputName) && outputName != "None")
			{
				for (int i = 0; i < _audioMixerGroupNames.Length; ++i)
				{
					if (_audioMixerGroupNames[i] == outputName)
					{
						mixerGroup = _audioMixerGroups[i];
						break;
					}
				}

				if (mixerGroup == null)
				{
					_logger.LogError("Unable to find AudioMixerGroup '{0}' for AudioEvent: {1}", outputName, audioEvent);
				}
			}

			return mixerGroup;
		}

		#endregion //PRIVATE METHODS

		#region EVENT HANDLERS

		/// <summary>
		/// The callback registered on every spawned event. An unfinished event gets its next clip,
		/// and a finished one is released.
		/// </summary>
		private void OnFinishPlayingAudioEvent(InternalAudioEvent internalAudioEvent)
		{
			if (internalAudioEvent != null && internalAudioEvent.AudioEvent != null)
			{
				bool finished = internalAudioEvent.Finished;
				if (!finished)
				{
					PlayAgain(internalAudioEvent);
				}
				else
				{
					ReleaseInternalAudioEvent(internalAudioEvent);
				}
			}
		}

		/// <summary>
		/// Caches each loaded clip in the resource service under the clip's own name.
		/// </summary>
		private void OnAudioClipsLoaded(AudioClip[] assetsFound)
		{
			for (int i = 0; i < assetsFound.Length; ++i)
			{
				_resourceService.CacheAsset<AudioClip>(assetsFound[i].name, assetsFound[i]);
			}
		}

		/// <summary>
		/// Fires only when the scene being left is the gameplay scene.
		/// </summary>
		private void OnSceneChanged(string oldScene, string newScene)
		{
			if (oldScene == SceneNames.Gameplay)
			{
				StopAll();
			}
		}

		/// <summary>
		/// Stops all active events for any reload location.
		/// </summary>
		private void OnApplicationReloaded(SceneLocation location)
		{
			StopAll();
		}

		#endregion //EVENT HANDLERS
	}
}
