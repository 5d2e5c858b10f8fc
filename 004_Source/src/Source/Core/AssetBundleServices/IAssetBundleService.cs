/*
 * Contract for the asset bundle service. Initialize takes the platform, CDN URL and client
 * manifest and returns an IEnumerator that the caller steps, for example as a Unity coroutine.
 * Assets and scenes are then fetched asynchronously from named bundles and unloaded when they are
 * no longer needed. DownloadStart reports the total byte count and DownloadProgress reports
 * progress per bundle, while Loaded, HasFailed and the settable CanDownload expose the service
 * state.
 */
using System;
using System.Collections;
using Source.Core.ResourceServices;
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
    public delegate void DownloadStartHandler(int totalBytes);
    public delegate void DownloadProgressHandler(string assetBundleName, float downloadProgress);


    public interface IAssetBundleLoadLevelAsyncOperation
    {
        /// <summary>
        /// The underlying Unity AsyncOperation for a level load.
        /// </summary>
        AsyncOperation Request { get; }
        
    }

    public interface IAssetBundleService : IDisposable
    {
        event DownloadStartHandler DownloadStart;
        event DownloadProgressHandler DownloadProgress;

        bool Loaded { get; }
        bool HasFailed { get; }
        bool CanDownload { get; set; }

        IEnumerator Initialize(string platform, string cdnURL, ClientManifest clientManifest);
        void Reset();

        /// <summary>
        /// trackReferences defaults to true and trackReferencesForDependencies to false.
        /// </summary>
        AssetBundleLoadAsyncOperation<T> GetAssetAsync<T>(string assetBundleName, string assetName, bool trackReferences = true, bool trackReferencesForDependencies = false) where T : UnityEngine.Object;
        LoadLevelAsyncOperation GetSceneAsync(string assetBundleName, string sceneName, bool additive, bool allowSceneActivation);
        void UnloadAssetBundle(string assetbundleName);
        void UnloadAssetBundlesAndDependencies(string assetBundleName);
        bool AssetBundleContains(string assetBundleName, string assetName);
        /// <summary>
        /// Results come through the onAssetLoaded callback rather than a return value.
        /// </summary>
        void GetAllAssets<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : UnityEngine.Object;
        bool Exist(string assetBundleName);
        AssetBundleLoadAsyncOperation<T> ReattemptDownload<T>(string assetbundleName, string assetName) where T : UnityEngine.Object;
        /// <summary>
        /// Returns a long, so sizes beyond the int range still fit.
        /// </summary>
        long GetDeltaDownloadSizeFromInstall();
    }
}
