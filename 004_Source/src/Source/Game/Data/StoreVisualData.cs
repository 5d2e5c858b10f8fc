/*
 * Data asset holding a single AssetReference, typed through ObjectField as GameObject and exposed
 * as AssetName.
 */
using Source.Core.Attributes;
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Store Visual")]
    public sealed class StoreVisualData : VisualInfo
    {
        [SerializeField, ObjectField(typeof(GameObject))]
        private AssetReference _assetName = default;

        public AssetReference AssetName => _assetName;
    }
}
