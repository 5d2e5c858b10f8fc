/*
 * Inspector-edited data for a visual effect: whether it loops, an optional light prefab, an audio
 * event, a duration and a list of sub-emitters. Each SubEmitterData points to a particle system
 * asset and gives how many particles it emits. When colorized, it also holds separate colors for
 * enemy and friendly sources. Every value is set in the editor and exposed only through getters.
 */
using Source.Core.Attributes;
using Source.Core.Audio;
using Source.Game.Graphics;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Data
{
    /// <summary>
    /// The struct is marked serializable so the _emitters list of VisualEffectData can be edited
    /// element by element in the inspector.
    /// </summary>
    [System.Serializable]
    public struct SubEmitterData
    {
        [SerializeField] private int _emissionCount;
        [SerializeField, ObjectField(typeof(ParticleSystem))] private AssetReference _particleSystem;
        [SerializeField] private bool _isColorized;
        [SerializeField, Header("Colors")]
        private Color _enemyColor;
        [SerializeField] private Color _friendlyColor;

        public int EmissionCount { get => _emissionCount; }
        public AssetReference ParticleSystem { get => _particleSystem; }
        public bool IsColorized { get => _isColorized; }
        public Color EnemyColor { get => _enemyColor; }
        public Color FriendlyColor { get => _friendlyColor; }
    }

    [CreateAssetMenu(menuName = "Data/Visual Effect Data")]
    public sealed class VisualEffectData : Visual
    {
        [SerializeField] private bool _looping;
        /// <summary>
        /// ObjectField tags this reference with the type it is expected to point to, here an
        /// AnimatedPointLight.
        /// </summary>
        [SerializeField, ObjectField(typeof(AnimatedPointLight))] private AssetReference _explosionLight;
        [SerializeField] private AudioEvent _audioEvent;
        [SerializeField] private float _effectDuration;
        [SerializeField] private List<SubEmitterData> _emitters;
        
        public bool Looping => _looping;
        /// <summary>
        /// Returns the Unity object name of this asset.
        /// </summary>
        public string Name => name;
        public List<SubEmitterData> Emitters => _emitters;
        public AudioEvent AudioEvent => _audioEvent;
        public AssetReference ExplosionLight => _explosionLight;
        public float EffectDuration => _effectDuration;

        /// <summary>
        /// The Button attribute exposes this method as an inspector button labelled "Update Effect
        /// Duration".
        /// </summary>
        [Button("Update Effect Duration")]
        private void UpdateEffectDuration()
        {
        }
    }
}
