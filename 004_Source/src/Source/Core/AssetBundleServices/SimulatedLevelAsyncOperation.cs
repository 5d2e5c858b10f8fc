/*
 * Represents a scene load with no Unity operation behind it: every argument is ignored and Request
 * stays null.
 */
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
    public sealed class SimulatedLevelAsyncOperation : LoadLevelAsyncOperation
    {
        public SimulatedLevelAsyncOperation(string assetbundleName, string sceneName, bool isAdditive, bool allowSceneActivation)
        {
            _operation = null;
        }
    }
}
