/*
 * Builds the bundle name for an asset from its bundle type.
 */
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
    public static class AssetBundleUtility
    {
        public static readonly string AssetBundleManifestName = "AssetBundleManifest";
        private static readonly string AssetBundleFormat = "{0}_{1}";

        /// <summary>
        /// Only weapons bundles are per asset: weapons with asset "Rifle" gives "weapons_rifle".
        /// Every other type returns its shared bundle name and ignores asset.
        /// </summary>
        public static string GetAssetBundleName(AssetBundleType type, string asset)
        {
            string name = string.Empty;
            if (type == AssetBundleType.weapons)
            {
                name = string.Format(AssetBundleFormat, type.NonAllocToString(), asset.ToLower());
            }
            else
            {
                name = type.NonAllocToString();
            }
            return name;
        }
    }
}
