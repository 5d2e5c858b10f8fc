using System;
using UnityEngine;

namespace Source.Core.Audio
{
	//All relating source parameters for an AudioSource
	[Serializable]
	public class AudioSourceParams
	{
		[SerializeField]
		private bool _randomDelay;	//Set the source to delay with random value
		
		[SerializeField]
		private float _delay;		//Set the source to delay by value

		[SerializeField]
		private float _minDelay;	//Set if _randomDelay is true, minimum value to delay by
		
		[SerializeField]
		private float _maxDelay;	//Set if _randomDelay is true, maximum value to delay by

		[SerializeField]
		private bool _randomVolume; //Set the source volume to a random value

		[SerializeField]
		private float _volume = 1.0f; //Set the source volume if _randomVolume is false

		[SerializeField]
		private float _minVolume;	//Set if _randomVolume is true, minimum volume to be set

		[SerializeField]
		private float _maxVolume;	//Set if _randomVolume is true, maximum volume to be set

		[SerializeField]
		private bool _randomPitch;	//Set the source pitch to a random value

		[SerializeField]
		private float _pitch = 1.0f;//Set the source pitch if _randomPitch is false

		/// <summary>
		/// Pitch is randomised between MinPitch and MaxPitch; the defaults span -3 to 3, so a
		/// random pitch may be negative.
		/// </summary>
		[SerializeField]
		private float _minPitch = -3.0f;	//Set if _randomPitch is true, minimum pitch to be set

		[SerializeField]
		private float _maxPitch = 3.0f;		//Set if _randomPitch is true, maximum pitch to be set

		[SerializeField]
		private float _stereoPan;	//Set the source pan

		[SerializeField]
		private float _spatialBlend;	//Set the spatial 3d blend
		
		/// <summary>
		/// Default 128 is the midpoint of Unity's 0-256 priority range, where lower values are more
		/// important.
		/// </summary>
		[SerializeField]
		private int _priority = 128;	//Set the source priority

		[SerializeField]
		private float _reverbZoneMix = 1.0f;	//Set the reverb amount

		[SerializeField]
		private float _dopplerLevel = 1.0f;	//Set the doppler amount

		[SerializeField]
		private AudioRolloffMode _volumeRolloff;	//Set the volume rolloff

		/// <summary>
		/// The distance settings apply only to 3D output, that is, when SpatialBlend is above 0.
		/// </summary>
		[SerializeField]
		private float _minDistance = 1.0f;	//Set the minimum distance before volume starts attenuating (between _minDistance and _maxDistance)
		
		[SerializeField]
		private float _maxDistance = 500.0f; //Set the distance where the sound stops attenuating at (between _minDistance and _maxDistance)

		public int Priority { get => _priority; set => _priority = value; }
		public bool RandomDelay { get => _randomDelay; set => _randomDelay = value; }
		public float Delay { get => _delay; set => _delay = value; }
		public float MinDelay { get => _minDelay; set => _minDelay = value; }
		public float MaxDelay { get => _maxDelay; set => _maxDelay = value; }
		public float Volume { get => _volume; set => _volume = value; }
		public bool RandomVolume { get => _randomVolume; set => _randomVolume = value; }
		public float MinVolume { get => _minVolume; set => _minVolume = value; }
		public float MaxVolume { get => _maxVolume; set => _maxVolume = value; }	
		public float Pitch { get => _pitch; set => _pitch = value; }
		public bool RandomPitch { get => _randomPitch; set => _randomPitch = value; }      
		public float MinPitch { get => _minPitch; set => _minPitch = value; }     
		public float MaxPitch { get => _maxPitch; set => _maxPitch = value; }
		public float StereoPan { get => _stereoPan; set => _stereoPan = value; }
		public float SpatialBlend { get => _spatialBlend; set => _spatialBlend = value; }
		public float ReverbZoneMix { get => _reverbZoneMix; set => _reverbZoneMix = value; }
		public float DopplerLevel { get => _dopplerLevel; set => _dopplerLevel = value; }
		public AudioRolloffMode VolumeRolloff { get => _volumeRolloff; set => _volumeRolloff = value; }
		public float MinDistance { get => _minDistance; set => _minDistance = value; }
		public float MaxDistance { get => _maxDistance; set => _maxDistance = value; }
	}
}
