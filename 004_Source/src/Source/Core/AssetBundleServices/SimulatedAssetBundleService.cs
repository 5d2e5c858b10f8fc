/*
 * Implements IAssetBundleService without touching real bundles. It always reports itself loaded
 * and not failed, says every bundle exists, and hands back operations configured with the
 * download-speed values from ResourceSettings. AssetBundleContains returns false, and GetAllAssets
 * returns without calling its callback. The unload and reset methods do nothing.
 */
using System;
using System.Collections;
using UnityEngine;
using Source.Game.Settings;
using Source.Core.ResourceServices;

namespace Source.Core.AssetBundleServices
{
    /// <summary>
    /// A compatible AssetBundle manager that operates on editor mode. 
    /// Keeps the manager and prefab usage the same between simulation and real-build
    /// </summary>
    public sealed class SimulatedAssetBundleService : IAssetBundleService, IDisposable
    {
        public event DownloadStartHandler DownloadStart;
        public event DownloadProgressHandler DownloadProgress;
        private ResourceSettings _resourceSettings;

        public SimulatedAssetBundleService(ResourceSettings resourceSettings)
        {
            _resourceSettings = resourceSettings;
        }
        public bool Loaded
        {
            get { return true; }
        }
        public bool HasFailed
        {
            get { return false; }
        }


        /// <summary>
        /// Settable, but not read anywhere in this class.
        /// </summary>
        public bool CanDownload { get; set; }

        /// <summary>
        /// Ignores cdnURL and clientManifest and never raises DownloadStart. After yielding one
        /// frame, it reports progress 1.0 for the platform name if anyone has subscribed.
        /// </summary>
        public IEnumerator Initialize(string platform, string cdnURL, ClientManifest clientManifest)
        {
            if (DownloadStart != null)
            {
            }
            yield return null;
            if (DownloadProgress == null)
            {
            }
            else
            {
                DownloadProgress.Invoke(platform, 1.0f);
            }
        }

        public void Reset()
        {
        }

        public void Dispose()
        {
            _resourceSettings = null;
        }

        public AssetBundleLoadAsyncOperation<T> GetAssetAsync<T>(string assetBundleName, string assetName, bool trackReferences = true, bool trackReferencesForDependencies = false) where T : UnityEngine.Object
        {
            var request = new SimulatedAssetAsyncOperation<T>(assetBundleName, assetName);
            // The reference-tracking flags are ignored; only the ResourceSettings download-speed
            // values shape how the request behaves.
            request.IsDownloading = _resourceSettings.EnableDownloadSpeed;
            request.DownloadRate = _resourceSettings.DownloadSpeed;
            request.DownloadSize = _resourceSettings.AverageDownloadSize;
            return request;
        }

        public AssetBundleLoadAsyncOperation<T> ReattemptDownload<T>(string assetbundleName, string assetName) where T : UnityEngine.Object
        {
            // A retry is just a fresh simulated request with the default tracking flags.
            return GetAssetAsync<T>(assetbundleName, assetName);
        }

        public LoadLevelAsyncOperation GetSceneAsync(string assetBundleName, string sceneName, bool additive, bool allowSceneActivation)
        {
            // Scene requests get the same download-speed values. The scene name and the additive
            // and activation flags go to an operation that ignores them.
            LoadLevelAsyncOperation request = new SimulatedLevelAsyncOperation(assetBundleName, sceneName, additive, allowSceneActivation);
            request.IsDownloading = _resourceSettings.EnableDownloadSpeed;
            request.DownloadRate = _resourceSettings.DownloadSpeed;
            request.DownloadSize = _resourceSettings.AverageDownloadSize;
            return request;
        }

        public void GetAllAssets<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : UnityEngine.Object
        {
            return;
        }

        public bool Exist(string assetBundleName)
        {
            return true;
        }

        public long GetDeltaDownloadSizeFromInstall()
        {
            // A fixed byte count; after the prompt's whole-megabyte division it displays as 0Mb.
            return 10260;
        }

        public void UnloadAssetBundle(string assetbundleName)
        {
        }

        public void UnloadAssetBundlesAndDependencies(string assetBundleName)
        {
        }

        public bool AssetBundleContains(string assetBundleName, string assetName)
        {
            return false;
        }
    }
}
