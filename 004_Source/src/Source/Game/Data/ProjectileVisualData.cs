/*
 * Data asset for a projectile's effects that derives directly from Visual. It holds visual effect
 * data for mid-air explosions, bounces, collision explosions, surface decals and being stuck to a
 * player. It also holds a moving sound and the in-game ProjectileFacade prefab reference.
 */
using Source.Core.Attributes;
using Source.Core.Audio;
using Source.Game.Objects.Projectiles;
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Projectile Visual")]
    public sealed class ProjectileVisualData : Visual
    {
        /// <summary>
        /// The field is named _explosion but is exposed as MidAirExplosion, which matches its
        /// tooltip.
        /// </summary>
        [SerializeField, Tooltip("Data when the projectile explodes in mid air")]
        private VisualEffectData _explosion = default;

        [SerializeField, Tooltip("Data when the projectile collides and does not explode")]
        private VisualEffectData _bounce = default;

        [SerializeField, Tooltip("Data when the projectile collides and explodes")]
        private VisualEffectData _collisionExplosion = default;

        [SerializeField, Tooltip("Data when the projectile explodes on a surface")]
        private VisualEffectData _decal = default;

        [SerializeField]
        private AudioEvent _movingAudio = default;

        [SerializeField, ObjectField(typeof(ProjectileFacade))]
        private AssetReference _inGamePrefab = default;

        /// <summary>
        /// Stuck effects come in two forms, per the tooltips: one for a non-local player and one
        /// for the local player. Each is exposed through its own property.
        /// </summary>
        [SerializeField, Tooltip("Data when the projectile gets stuck to a non-local player")]
        private VisualEffectData _stuckEffect = default;

        [SerializeField, Tooltip("Data when the projectile gets stuck to the local player")]
        private VisualEffectData _stuckEffectLocalPlayer = default;

        public VisualEffectData MidAirExplosion => _explosion;
        public VisualEffectData Bounce => _bounce;
        public VisualEffectData CollisionExplosion => _collisionExplosion;
        public VisualEffectData Decal => _decal;
        public AudioEvent MovingAudio => _movingAudio;
        public AssetReference InGamePrefab => _inGamePrefab;
        public VisualEffectData StuckEffect => _stuckEffect;
        public VisualEffectData StuckEffectLocalPlayer => _stuckEffectLocalPlayer;

        public override void OnAssignMissingAssets()
        {
        }
    }
}
