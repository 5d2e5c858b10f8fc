/*
 * Loads one asset from a bundle already in memory: the constructor starts the asynchronous load at
 * high priority, and each MoveNext polls IsDone and, once it is done, copies the result into
 * Asset.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Source.Core.AssetBundleServices
{
    public class AssetBundleLoadAssetAsyncOperation<T> : AssetBundleLoadAsyncOperation<T> where T : Object
    {
        #region Constants
        private const int HighPriorty = 1000;
        private const int ForceLoadPriorty = 1;
        #endregion

        #region Private Fields
        private AssetBundleRequest _request = null;
        private LoadedAssetBundle _loadedBundle = null;
        private string _assetName;
        #endregion

        #region Constructor
        public AssetBundleLoadAssetAsyncOperation(LoadedAssetBundle loadedBundle, string assetName)
        {
            _loadedBundle = loadedBundle;
            // With no bundle, or a bundle whose AssetBundle is null, no request is made and IsDone
            // stays false on every poll.
            if (_loadedBundle != null && _loadedBundle.Bundle != null)
            {
                _request = _loadedBundle.Bundle.LoadAssetAsync<T>(assetName);
                _request.priority = HighPriorty;
            }
        }
        #endregion

        #region Override Methods
        public override bool MoveNext()
        {
            var isDone = IsDone();
            if (isDone)
            {
                _asset = (T)_request.asset;
            }

            return !isDone;
        }

        public override bool IsDone()
        {
            // Needs the download, real or simulated, to be complete and a finished request.
            var isDone = IsSimulatedDownloadComplete() && _request != null && _request.isDone;
            // A finished request with a null asset lowers its priority to ForceLoadPriorty and
            // reports not done, so MoveNext keeps enumerating.
            if (isDone)
            {
                var asset = _request.asset;
                if (asset == null)
                {
                    _request.priority = ForceLoadPriorty;
                    isDone = false;
                }
            }

            return isDone;
        }

        #endregion
    }
}
