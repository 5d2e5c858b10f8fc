/*
 * A serializable asset describing one sound event. It holds how clips are chosen, whether the
 * sound loops, output and local output names with their selected indices, source parameters, the
 * clip references, notes and a source limit. Name reads the Unity object name once and caches it.
 */
using System.Collections.Generic;
using Source.Core.Attributes;
using Source.Game.Data;
using UnityEngine;

namespace Source.Core.Audio
{
    [CreateAssetMenu]
    public sealed class AudioEvent : ScriptableObject
    {
        /// <summary>
        /// Not serialized. Name fills it lazily, so it is empty on each freshly loaded instance
        /// until Name is first read.
        /// </summary>
        private string _name;
        [SerializeField]
        private AudioModeType _modeType = AudioModeType.Random;

        public AudioModeType ModeType { get { return _modeType; } }


        [SerializeField]
        private bool _loop = false;
        public bool Loop { get { return _loop; } }

        /// <summary>
        /// The index and the output string are stored and set independently of each other.
        /// </summary>
        [SerializeField]
        private int _outputSelectIndex = 0;
        public int OutputSelectedIndex
        {
            get
            {
                return _outputSelectIndex;
            }
            set
            {
                _outputSelectIndex = value;
            }
        }

        [SerializeField]
        private string _output;
        public string Output
        {
            get
            {
                return _output;
            }
            set
            {
                _output = value;
            }
        }

        [SerializeField]
        private int _localSelectedIndex = 0;
        public int LocalOutputSelectedIndex
        {
            get
            {
                return _localSelectedIndex;
            }
            set
            {
                _localSelectedIndex = value;
            }
        }

        [SerializeField]
        private string _localOutput;
        public string LocalOutput
        {
            get
            {
                return _localOutput;
            }
            set
            {
                _localOutput = value;
            }
        }

        [SerializeField]
        private AudioSourceParams _audioSourceParams;
        public AudioSourceParams AudioSourceParams { get { return _audioSourceParams; } }

        [SerializeField]
        private List<AssetReference> _audioClips;
        public List<AssetReference> AudioClips
        {
            get
            {
                return _audioClips;
            }
            set
            {
                _audioClips = value;
            }
        }

        /// <summary>
        /// TextArea shows the notes as a multi-line box in the Inspector.
        /// </summary>
        [TextArea]
        [SerializeField]
        private string _notes;
        public string Notes { get { return _notes; } }

        /// <summary>
        /// New assets default to a limit of 1.
        /// </summary>
        [SerializeField]
        private int _maxSources = 1;
        public int MaxSources
        {
            get
            {
                return _maxSources;
            }
            set
            {
                _maxSources = value;
            }
        }

        public string Name
        {
            get
            {
                // A null or empty cache triggers a read of this.name. Once the name is cached, a
                // later rename of the object is not reflected.
                if (string.IsNullOrEmpty(_name))
                {
                    _name = this.name;
                }
                return _name;
            }
        }
    }
}
