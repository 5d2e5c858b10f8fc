// Stand-in for Unity's AudioMixer (the engine is not served by any registry): its named groups and the values set on its parameters; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();
		private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

		public AudioMixer() : this(new string[0])
		{
		}

		/// <summary>
		/// A mixer asset is made in the editor; here it is made with the names of its groups.
		/// </summary>
		public AudioMixer(params string[] groupNames)
		{
			foreach (string groupName in groupNames)
			{
				_groups.Add(new AudioMixerGroup { name = groupName, audioMixer = this });
			}
		}

		/// <summary>
		/// Groups whose name contains subPath; an empty path matches every group.
		/// </summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			return _groups.FindAll(g => string.IsNullOrEmpty(subPath) || g.name.Contains(subPath)).ToArray();
		}

		public bool SetFloat(string name, float value)
		{
			_parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return _parameters.TryGetValue(name, out value);
		}
	}
}
