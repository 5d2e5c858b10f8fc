/*
 * Data asset listing two sprite atlases, one for avatars and one for avatar skins, as
 * AssetReferences typed through ObjectField. Its OnAssignMissingAssets override only calls the
 * base hook.
 */
using Source.Core.Attributes;
using System;
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Avatar Type Visual")]
    public sealed class AvatarTypeVisualData : VisualInfo
    {
        [SerializeField, ObjectField(typeof(SpriteAtlas))]
        private AssetReference _avatarsSpriteAtlas = default;

        [SerializeField, ObjectField(typeof(SpriteAtlas))]
        private AssetReference _avatarSkinSpriteAtlas = default;

        public AssetReference AvatarsSpriteAtlas => _avatarsSpriteAtlas;
        public AssetReference AvatarSkinSpriteAtlas => _avatarSkinSpriteAtlas;

        public override void OnAssignMissingAssets()
        {
            base.OnAssignMissingAssets();
        }
    }
}
