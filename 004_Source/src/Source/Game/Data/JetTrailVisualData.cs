/*
 * Data asset for a jet trail: in-game and menu prefabs plus a sprite icon, each kept as an
 * AssetReference whose ObjectField attribute names the expected type. Its OnAssignMissingAssets
 * override only calls the base hook.
 */
using Source.Core.Attributes;
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Jet Trail Visual")]
    public sealed class JetTrailVisualData : VisualInfo
    {
        [SerializeField, ObjectField(typeof(GameObject))]
        private AssetReference _inGamePrefab = default;

        [SerializeField, ObjectField(typeof(GameObject))]
        private AssetReference _menuPrefab = default;

        [SerializeField, ObjectField(typeof(Sprite))]
        private AssetReference _icon = default;

        public AssetReference InGamePrefab => _inGamePrefab;
        public AssetReference MenuPrefab => _menuPrefab;
        public AssetReference Icon => _icon;

        public override void OnAssignMissingAssets()
        {
            base.OnAssignMissingAssets();
        }
    }
}
