using System;
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Core.Audio
{
	/// <summary>
	/// Plays or stops a single AudioEvent on component lifecycle events, following this transform
	/// or a given one.
	/// </summary>
	sealed public class AudioTrigger : SYBEVAN.SYBEVANBehaviour, IInitialize
	{
		#region MEMBERS

		private IAudioService _audioService;
		private bool _applicationQuit = false;
		private bool _isInitialized = false;

		[SerializeField]
		private AudioTriggerType _playTrigger;
		[SerializeField]
		private AudioTriggerType _stopTrigger;

		[SerializeField]
		private AudioEvent _audioEvent;

		[SerializeField]
		private bool _followTarget;
		[SerializeField]
		private Transform _followTransform;

		/// <summary>
		/// Stays -1 until Play succeeds, so Stop does nothing for a trigger that never played;
		/// after a failed play it may hold a negative code.
		/// </summary>
		private int _audioEventID = -1;

		#endregion //MEMBERS

		#region PROPERTIES

		[Inject]
		public IAudioService AudioService { get=>_audioService; set=>_audioService=value; }

		#endregion //PROPERTIES

		#region MONOBEHAVIOUR

		/// <summary>
		/// Implementation of IInitialize
		/// <seealso cref="SYBEVAN.DependencyInjection.IInitialize"/>
		/// </summary>
		public void Initialize()
		{
			if (_audioService == null)
			{
				_logger.LogError("Audio trigger has no GameObjectContext.  You must have a game object context attached, with the audio trigger in the Components list in order for it to play.");
			}

			//Since the non standard mono behaviours don't have an Awake/Start Unity call, but rather they call Initialize,
			//Play/Stop that happen on "Awake/Start" need to happen here
			if (_playTrigger == AudioTriggerType.OnAwake)
			{
				Play();
			}

			// Play on OnEnable is held back until this flag is set, because Unity's OnEnable fires
			// before injection supplies the service.
			_isInitialized = true; //Set after Initialize has been called

			//_isInitialized is used with the bool to play the audio onenable, but only when Initialize has been called
			//Ths is because if _playTrigger is OnEnable, then the game will play the Audio the Object that has the script is
			//created, which is before the Initialize call.
			if (base.isActiveAndEnabled)
			{
				OnEnable();
			}
		}

		private void OnEnable()
		{
			if (_isInitialized && _playTrigger == AudioTriggerType.OnEnable)
			{
				Play();
			}
		}

		private void Start()
		{
			if (_playTrigger == AudioTriggerType.OnStart)
			{
				Play();
			}
		}

		private void OnDisable()
		{
			// Skipped during quit, so no sounds are played or stopped while the application is
			// shutting down.
			if (!_applicationQuit)
			{
				if (_playTrigger == AudioTriggerType.OnDisable)
				{
					Play();
				}
				else if (_stopTrigger == AudioTriggerType.OnDisable)
				{
					Stop();
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_stopTrigger == AudioTriggerType.OnDestory)
			{
				Stop();
			}
		}

		private void OnApplicationQuit()
		{
			_applicationQuit = true;
		}

		#endregion	//MONOBEHAVIOUR	
		public void Play()
		{
			if (_audioService != null)
			{
				Transform transformToFollow = null;
				if (_followTarget)
				{
					// Falls back to this object's own transform when no follow transform is
					// assigned.
					transformToFollow = _followTransform != null ? _followTransform : _transform;
				}

				_audioEventID = _audioService.Play(_audioEvent, transformToFollow);
			}
		}

		public void Stop()
		{
			if (_audioService != null && _audioEventID != -1)
			{
				_audioService.Stop(_audioEventID);
			}
		}
	}
}
