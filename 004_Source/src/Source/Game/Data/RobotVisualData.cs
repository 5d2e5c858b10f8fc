/*
 * Data asset for a robot. It holds the in-game RobotView model as an AssetReference typed through
 * ObjectField, audio events for creation and despawn, and the visual effect data for its
 * explosion, each exposed through a read-only property.
 */
using Source.Core.Attributes;
using Source.Core.Audio;
using Source.Game.Objects.Robots.View;
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Robot Visual")]
    public sealed class RobotVisualData : VisualInfo
    {
        [SerializeField, ObjectField(typeof(RobotView))]
        private AssetReference _inGameModel = default;

        [SerializeField]
        private AudioEvent _createAudioEvent = default;

        [SerializeField]
        private AudioEvent _despawnAudioEvent = default;

        [SerializeField]
        private VisualEffectData _explosionEffect = default;

        public AssetReference InGameModel => _inGameModel;
        public AudioEvent CreateAudioEvent => _createAudioEvent;
        public AudioEvent DespawnAudioEvent => _despawnAudioEvent;
        public VisualEffectData ExplosionEffect => _explosionEffect;

        public override void OnAssignMissingAssets()
        {
        }
    }
}
