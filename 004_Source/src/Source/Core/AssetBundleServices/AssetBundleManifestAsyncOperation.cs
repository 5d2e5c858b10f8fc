/*
 * Asset load operation for the AssetBundleManifest type; loading and polling all come from the
 * base, with the manifest named by assetName.
 */
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
    public sealed class AssetBundleManifestAsyncOperation : AssetBundleLoadAssetAsyncOperation<AssetBundleManifest>
    {
        #region Constructor
        public AssetBundleManifestAsyncOperation(
            LoadedAssetBundle loadedBundle,
            string assetName) : base(loadedBundle, assetName)
        {
        }
        #endregion
    }
}
