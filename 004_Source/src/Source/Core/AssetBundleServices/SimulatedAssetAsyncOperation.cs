/*
 * Represents an asset load without loading anything: the constructor arguments are ignored, and
 * IsDone depends only on the base class's simulated download check.
 */
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
    public sealed class SimulatedAssetAsyncOperation<T> : AssetBundleLoadAsyncOperation<T> where T : UnityEngine.Object
    {
        public SimulatedAssetAsyncOperation(string assetBundle, string assetName)
        {
        }

        public override bool IsDone()
        {
            return IsSimulatedDownloadComplete();
        }
    }
}
