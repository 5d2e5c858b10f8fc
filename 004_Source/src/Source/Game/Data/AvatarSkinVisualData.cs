/*
 * Data asset, created from the Data/Avatar Skin Visual menu, that ties an avatar ID to its skin
 * assets: a low-res texture, high-res and wipe materials, and a skin icon. Each asset is an
 * AssetReference whose ObjectField attribute names the expected asset type.
 */
using Source.Core.Attributes;
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Avatar Skin Visual")]
    public sealed class AvatarSkinVisualData : VisualInfo
    {
        [SerializeField]
        private int _avatarID = default;

        [Header("Materials")]
        [SerializeField, ObjectField(typeof(Texture2D))]
        private AssetReference _lowRes = default;

        [SerializeField, ObjectField(typeof(Material))]
        private AssetReference _materialHighRes = default;

        [SerializeField, ObjectField(typeof(Material))]
        private AssetReference _materialHighResWipe = default;

        [SerializeField, ObjectField(typeof(Sprite))]
        private AssetReference _skinIcon = default;

        public int AvatarID => _avatarID;
        public AssetReference LowRes => _lowRes;
        public AssetReference MaterialHighRes => _materialHighRes;
        public AssetReference MaterialHighResWipe => _materialHighResWipe;
        public AssetReference SkinIcon => _skinIcon;

        public override void OnAssignMissingAssets()
        {
        }
    }
}
