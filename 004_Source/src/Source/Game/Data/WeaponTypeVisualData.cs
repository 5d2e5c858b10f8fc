/*
 * Asset holding the visuals shared by one weapon type. It references in-game, menu and blueprint
 * prefabs, the base projectile visuals, the weapon and blueprint outline sprites, and photo
 * settings for normal and blueprint shots. Each AssetReference is tagged through ObjectField with
 * the type it is expected to point to, so the inspector constrains what can be assigned. The ID
 * used to look the asset up is inherited from VisualInfo.
 */
using Source.Core.Attributes;
using Source.Game.Objects.Weapons;
using Source.Game.UI.PhotoStudio;
using Source.Game.UI.Menus;
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Weapon Type Visual")]
    public sealed class WeaponTypeVisualData : VisualInfo
    {
        [SerializeField, ObjectField(typeof(VisualWeapon)), Header("Game Assets")] private AssetReference _inGamePrefab;
        [SerializeField, ObjectField(typeof(MenuAvatarWeapon))] private AssetReference _menuPrefab;
        [SerializeField, ObjectField(typeof(GameObject))] private AssetReference _blueprintPrefab;
        
        [SerializeField, Header("Projectiles")] private ProjectileVisualData _baseProjectile;

        [SerializeField, ObjectField(typeof(Sprite)), Header("Outlines")] private AssetReference _weaponOutline;
        [SerializeField, ObjectField(typeof(Sprite))] private AssetReference _blueprintOutline;
        
        [SerializeField, Header("Photo Settings")] private Source.Game.UI.PhotoStudio.PhotoSettingsData _normalPhotoSettings;
        [SerializeField] private Source.Game.UI.PhotoStudio.PhotoSettingsData _blueprintPhotoSettings;
        /// <summary>
        /// Range only limits the inspector slider to 0 through 1. The default for new assets is
        /// 0.2.
        /// </summary>
        [SerializeField, Range(0f,1f)] private float _blueprintOpacityThreshold = 0.2f;
        
        
        public AssetReference InGamePrefab => _inGamePrefab;
        public AssetReference MenuPrefab => _menuPrefab;
        public AssetReference BlueprintPrefab => _blueprintPrefab;
        public ProjectileVisualData BaseProjectile => _baseProjectile;
        /// <summary>
        /// Exposes _weaponOutline under the shorter name Outline.
        /// </summary>
        public AssetReference Outline => _weaponOutline;
        public AssetReference BlueprintOutline => _blueprintOutline;
        public PhotoSettingsData NormalPhotoSettingsData => _normalPhotoSettings;
        public PhotoSettingsData BlueprintPhotoSettingsData => _blueprintPhotoSettings;
        public float BlueprintOpacityThreshold => _blueprintOpacityThreshold;

        /// <summary>
        /// Overrides the missing-asset hook from the base visual type; this type assigns nothing in
        /// it.
        /// </summary>
        public override void OnAssignMissingAssets()
        {
        }
    }
}
