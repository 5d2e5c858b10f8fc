// Stand-in for Unity's AudioSource (the engine is not served by any registry): holds its settings and whether it plays, by the clip's length on the frame loop's clock; no sound is made.
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private bool _playing;
		private float _startTime;

		public AudioClip clip { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool loop { get; set; }
		public int priority { get; set; } = 128;
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float panStereo { get; set; }
		public float spatialBlend { get; set; }
		public float reverbZoneMix { get; set; } = 1f;
		public float dopplerLevel { get; set; } = 1f;
		public AudioRolloffMode rolloffMode { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;

		/// <summary>
		/// True from Play until Stop, or until a clip that does not loop has run its length.
		/// </summary>
		public bool isPlaying
		{
			get
			{
				if (!_playing || clip == null)
				{
					return false;
				}
				return loop || Time.time - _startTime < clip.length;
			}
		}

		public void Play()
		{
			_playing = true;
			_startTime = Time.time;
		}

		public void Stop()
		{
			_playing = false;
		}
	}
}
