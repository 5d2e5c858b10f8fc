/*
 * Loads one asset from a bundle that a download coroutine is still fetching. Each poll runs
 * IsDone: once the simulated download is complete and the routine has stopped, it looks the bundle
 * up in the shared loaded-bundles dictionary and starts an asynchronous asset load at high
 * priority; MoveNext then copies the finished asset into Asset. If the bundle is missing after the
 * routine ends, the routine is stopped, an error is logged and the operation ends with a null
 * asset.
 */
using System;
using System.Collections.Generic;
using SYBEVAN;
using SYBEVAN.Logging;
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
    public sealed class AssetBundleDownloadAsyncOperation<T> : AssetBundleLoadAsyncOperation<T>
        where T : UnityEngine.Object
    {
        #region Constants
        /// <summary>
        /// Priority given to the asset request when it is created, so it is scheduled ahead of
        /// lower-priority loads.
        /// </summary>
        private const int HighPriorty = 1000;
        private const int ForceLoadPriorty = 1;
        #endregion

        #region Private Fields
        private SYBEVANCoroutine _downloadRoutine;
        private Dictionary<string, LoadedAssetBundle> _loadedBundles;
        private string _assetBundleName;
        private string _assetName;
        private AssetBundleRequest _request = null;
        private ISBMLog _logger;

        #endregion

        #region Constructor
        public AssetBundleDownloadAsyncOperation(
            ISBMLog logger,
            SYBEVANCoroutine downloadBundleRoutine,
            Dictionary<string, LoadedAssetBundle> loadedBundles,
            string assetBundleName,
            string assetName)
        {
            _downloadRoutine = downloadBundleRoutine;
            _loadedBundles = loadedBundles;
            _assetBundleName = assetBundleName;
            _assetName = assetName;
            _logger = logger;
        }

        #endregion

        public override bool MoveNext()
        {
            // IsDone returns true without a request when the bundle is missing; the operation then
            // ends with no asset.
            var isDone = IsDone();
            if (isDone && _request != null)
            {
                _asset = (T)_request.asset;
            }

            return !isDone;
        }

        public override bool IsDone()
        {
            // A null routine counts as finished here; the request itself still has to exist and
            // finish below.
            var isDone = IsSimulatedDownloadComplete() && (_downloadRoutine == null || !_downloadRoutine.IsRunning);
            // The request is created at most once, and only after the routine has stopped running,
            // since the bundle is only in the dictionary after the download.
            if (_request == null && _downloadRoutine != null && !_downloadRoutine.IsRunning)
            {
                LoadedAssetBundle loadedBundle = null;
                if (!_loadedBundles.TryGetValue(_assetBundleName, out loadedBundle))
                {
                    _downloadRoutine.Stop();
                    _logger.LogError("After downloading asset bundles couldn't find the bundle that was loaded! AB: {0}", _assetBundleName);
                    return true;
                }

                if (loadedBundle != null && loadedBundle.Bundle != null)
                {
                    _request = loadedBundle.Bundle.LoadAssetAsync<T>(_assetName);
                    _request.priority = HighPriorty;
                }
            }

            // A request that finishes with a null asset is not treated as done: its priority drops
            // to ForceLoadPriorty (1) and polling continues.
            isDone = isDone && _request != null && _request.isDone;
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
    }
}
