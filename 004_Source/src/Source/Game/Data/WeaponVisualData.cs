/*
 * Per-weapon visual and audio data, identified by the ID inherited from VisualInfo. It groups the
 * weapon's projectile visuals and its low- and high-resolution material references. It also holds
 * card art references: sprite, atlas, background and effect. Seven audio events cover the firing
 * cycle from start through charge, charge cancel, loop, end, cooldown and cooldown complete.
 * Visual effect data describes the muzzle flash, charge and shell casings, alongside a
 * LightningBolt reference for the muzzle and the perk visual data. All values are assigned in the
 * inspector and read through getters.
 */
using Source.Core.Attributes;
using Source.Core.Audio;
using Source.Game.Objects.Weapons;
using UnityEngine;


namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Weapon Visual")]
    public sealed class WeaponVisualData : VisualInfo
    {
        /// <summary>
        /// Projectile visuals for this specific weapon, held separately from the BaseProjectile on
        /// WeaponTypeVisualData.
        /// </summary>
        [SerializeField] private ProjectileVisualData _projectile;
        [SerializeField, Header("Materials"), ObjectField(typeof(Material))] 
        private AssetReference _materialLowRes;
        [SerializeField, ObjectField(typeof(Material))] private AssetReference _materialHighRes;


        [SerializeField, Header("Sprites"), ObjectField(typeof(Sprite))] private AssetReference _cardSprite;
        /// <summary>
        /// The atlas is referenced alongside the card sprite, each constrained by ObjectField to
        /// its own asset type.
        /// </summary>
        [SerializeField, ObjectField(typeof(UnityEngine.U2D.SpriteAtlas))] private AssetReference _cardSpriteAtlas;
        [SerializeField, ObjectField(typeof(Sprite))] private AssetReference _cardBackground;
        [SerializeField, ObjectField(typeof(GameObject))] private AssetReference _cardEffect;
        
        [SerializeField, Header("Audio")] private AudioEvent _audioStart;
        [SerializeField] private AudioEvent _audioCharge;
        [SerializeField] private AudioEvent _audioChargeCancel;
        [SerializeField] private AudioEvent _audioLoop;
        [SerializeField] private AudioEvent _audioEnd;
        [SerializeField] private AudioEvent _audioCooldown;
        [SerializeField] private AudioEvent _audioCooldownComplete;

        
        [SerializeField, Header("Visual Effects")] private VisualEffectData _muzzleFlash;
        /// <summary>
        /// Unlike the other muzzle effects, this is a prefab reference constrained to LightningBolt
        /// rather than VisualEffectData.
        /// </summary>
        [SerializeField, ObjectField(typeof(LightningBolt))]private AssetReference _muzzleLightning;
        [SerializeField] private VisualEffectData _chargeEffect;
        [SerializeField] private VisualEffectData _shellCasings;
        
        [SerializeField, Header("Data")] private PerkVisualData _perkVisualData;

        /// <summary>
        /// Both material references are exposed; choosing between the low- and high-resolution
        /// material is not done in this type.
        /// </summary>
        public AssetReference MaterialLowRes => _materialLowRes;
        public AssetReference MaterialHighRes => _materialHighRes;
        public ProjectileVisualData Projectile => _projectile;
        public AudioEvent AudioStart => _audioStart;
        public AudioEvent AudioCharge => _audioCharge;
        public AudioEvent AudioChargeCancel => _audioChargeCancel;
        public AudioEvent AudioEnd => _audioEnd;
        public AudioEvent AudioLoop => _audioLoop;
        public AudioEvent AudioCooldown => _audioCooldown;
        public AudioEvent AudioCooldownComplete => _audioCooldownComplete;
        public VisualEffectData MuzzleFlash => _muzzleFlash;
        public PerkVisualData PerkVisualData => _perkVisualData;
        public AssetReference MuzzleLightning => _muzzleLightning;
        public VisualEffectData ShellCasings => _shellCasings;
        public AssetReference CardSprite => _cardSprite;
        public AssetReference CardSpriteAtlas => _cardSpriteAtlas;
        public AssetReference CardBackground => _cardBackground;

        public override void OnAssignMissingAssets()
        {
        }
    }
}
