// Stand-in for Unity's AudioMixerGroup (the engine is not served by any registry): a named output of a mixer.
namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; internal set; }
	}
}
