/*
 * Serializable lookup data mapping sprite atlas tags to the asset bundles that hold them.
 * SpriteAtlasMap is a ScriptableObject holding a list of tag and bundle pairs, which
 * ResourceService loads from Resources and scans linearly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Core.ResourceServices
{
    /// <summary>
    /// A default instance has both fields null, which GetSpriteAssetLocation treats as not found.
    /// </summary>
    [Serializable]
    public struct SpriteAtlasLocation
    {
        [SerializeField]
        private string _spriteAtlasTag;

        [SerializeField]
        private string _assetBudleName;

        public SpriteAtlasLocation(string assetBundleName, string spriteAtlasTag)
        {
            _assetBudleName = assetBundleName;
            _spriteAtlasTag = spriteAtlasTag;
        }

        public string AsssetBundleName { get { return _assetBudleName; } }
        public string SpriteAtlasTag { get { return _spriteAtlasTag; } }


        public override string ToString()
        {
            return string.Format("AssetBundleName: {0} SpriteAtlasTag: {1}", _assetBudleName, _spriteAtlasTag);
        }
    }

    public sealed class SpriteAtlasMap : ScriptableObject
    {
        [SerializeField]
        private List<SpriteAtlasLocation> _atlases = null;
        public List<SpriteAtlasLocation> Atlases { get { return _atlases; } set { _atlases = value; } }
    }
}
