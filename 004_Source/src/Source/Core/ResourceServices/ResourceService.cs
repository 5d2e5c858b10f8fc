/*
 * Gives callers one entry point for loading Unity assets and arena scenes, choosing between a
 * named-asset cache, the Resources folder and an asset bundle service. Dependencies arrive through
 * injected property setters and must be set before Initialize, which subscribes to the application
 * reload signal and loads the sprite atlas map and client manifest from Resources. Asynchronous
 * requests return operation objects from the bundle service. The callback overloads wrap those
 * operations in coroutines, started on the injected coroutine service, that invoke the handler
 * once the operation finishes. Cache entries are keyed by a single name string, never by bundle,
 * and are added only through CacheAsset. They are removed through ReleaseAsset or cleared when the
 * application reloads to the boot scene.
 */
using System.Collections;
using System.Collections.Generic;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using SYBEVAN.Tuples;
using Source.Core.AssetBundleServices;
using Source.Core.Connectivity;
using Source.Game.Data;
using UnityEngine;

namespace Source.Core.ResourceServices
{
    public sealed class ResourceService : IResourceService, System.IDisposable
    {
        private static readonly string SpriteAtlasMapNameLocation = "Data/SpriteAtlasMap";

        private IAssetBundleService _assetBundleService;
        private ICoroutine _coroutineService;
        private ISBMLog _logger;

        /// <summary>
        /// Consulted before any Resources or bundle load; nothing in this class adds to it except
        /// CacheAsset.
        /// </summary>
        private ResourceCache _resourceCache;
        /// <summary>
        /// Loaded once in Initialize and left null if the asset is missing, in which case every
        /// sprite atlas lookup logs an error.
        /// </summary>
        private SpriteAtlasMap _spriteAtlasMap;

        private ApplicationReloadSignal _applicationReloadSignal;

        private ClientManifest _clientManifest = null;

        [Inject]
        public ISBMLog Logger { set { _logger = value; } }

        [Inject]
        public IAssetBundleService AssetBundleService { set { _assetBundleService = value; } }

        [Inject]
        public ICoroutine CoroutineService { set { _coroutineService = value; } }

        [Inject]
        public ResourceCache ResourceCache { set { _resourceCache = value; } }

        [Inject]
        public ApplicationReloadSignal ApplicationReloadSignal { set { _applicationReloadSignal = value; } }

        public bool Initialized { get; private set; }
        public ClientManifest ClientManifest { get { return _clientManifest; } }

        #region IService impl
        /// <summary>
        /// A missing dependency is only logged and the method carries on, so Initialized becomes
        /// true even when some services are unusable.
        /// </summary>
        public void Initialize()
        {
            if (_coroutineService == null)
            {
                _logger.LogError("Coroutine service not injected!");
            }

            if (_assetBundleService == null)
            {
                _logger.LogError("Asset bundle service not injected!");
            }

            if (_resourceCache == null)
            {
                _logger.LogError("Resource cache is not available!");
            }
            if( _applicationReloadSignal != null )
            {
                // Dispose removes this handler again; without that, the signal would keep calling
                // into a disposed service.
                _applicationReloadSignal.Event += OnApplicationReload;
            }
            else
            {
                _logger.LogError("Application reload signal not found!");
            }

            // Resources.Load returns null when nothing of that type is at the path, which the
            // checks below report.
            _spriteAtlasMap = Resources.Load<SpriteAtlasMap>(SpriteAtlasMapNameLocation);
            _clientManifest = Resources.Load<ClientManifest>(ClientManifest.ClientManifestLocation);

            if (_spriteAtlasMap == null)
            {
                _logger.LogError("Unable to find sprite atlas map in Resources! Location: {0}", SpriteAtlasMapNameLocation);
            }

            if( _clientManifest == null )
            {
                _logger.LogError("Unable to find client manifest in Resources! Location: {0}", ClientManifest.ClientManifestLocation);
            }

            Initialized = true;
        }

        /// <summary>
        /// Reverses the subscription made in Initialize and drops the injected references, so later
        /// calls see those services as missing.
        /// </summary>
        public void Dispose()
        {
            if(_applicationReloadSignal != null )
            {
                _applicationReloadSignal.Event -= OnApplicationReload;
            }
            _assetBundleService = null;
            _coroutineService = null;
            _logger = null;
            _spriteAtlasMap = null;
            _applicationReloadSignal = null;
        }
        #endregion

        #region IResourceService impl

        #region Arena
        /// <summary>
        /// The LoadScene coroutine polls the returned operation and runs onLevelLoaded once it is
        /// done. If no bundle service was injected, the operation is null and the callback never
        /// runs; only a missing coroutine service is logged.
        /// </summary>
        public void LoadArena(string sceneName, bool additive, bool allowSceneActivation, SceneLoadedHandler onLevelLoaded)
        {
            if (_coroutineService != null)
            {
                LoadLevelAsyncOperation operation = LoadArena(sceneName, additive, allowSceneActivation);
                _coroutineService.StartCoroutine(LoadScene(operation, onLevelLoaded));
                return;
            }

            _logger.LogError("Unable to load the scene: SceneName: {0} Additive: {1} AllowActivation: {2}", sceneName, additive, allowSceneActivation);
            return;
        }

        /// <summary>
        /// Maps the scene name to its bundle in the arenas group, then asks the bundle service for
        /// the scene; returns null when no bundle service was injected.
        /// </summary>
        public LoadLevelAsyncOperation LoadArena(string sceneName, bool additive, bool allowSceneActivation)
        {
            string assetBundleName = AssetBundleUtility.GetAssetBundleName(AssetBundleType.arenas, sceneName);

            LoadLevelAsyncOperation operation = null;

            if(_assetBundleService != null)
            {
                operation = _assetBundleService.GetSceneAsync(assetBundleName, sceneName, additive, allowSceneActivation);
            }
            return operation;
        }
        #endregion


        #region Assets

        #region Simple Loads
        /// <summary>
        /// A cached entry under assetPath wins; otherwise Resources.Load is used, which gives null
        /// when nothing of type T is there. The result is not added to the cache.
        /// </summary>
        public T GetAsset<T>(string assetPath) where T : Object
        {
            T asset = (T)null;
            if (_resourceCache.ContainsAssets(assetPath))
            {
                asset = _resourceCache.GetAsset<T>(assetPath);
            }
            else
            {
                asset = Resources.Load<T>(assetPath);
            }
            return asset;
        }
        #endregion

        #region AssetReference loads
        /// <summary>
        /// Starts a coroutine that waits for the load and calls onAssetLoaded(asset, true) on
        /// success; a null asset only logs an error, and the handler is not called.
        /// </summary>
        public void GetAsset<T>(AssetReference assetReference, AssetLoadedHandler<T> onAssetLoaded) where T : Object
        {
            string assetName = assetReference.AssetName;

            AssetBundleLoadAsyncOperation<T> operation = GetAsset<T>(assetReference);
            _coroutineService.StartCoroutine(LoadAsset(assetName, operation, onAssetLoaded));
            return;
        }

        public AssetBundleLoadAsyncOperation<T> GetAsset<T>(AssetReference assetReference, bool trackReferencesForDependencies = false) where T : Object
        {
            string assetBundleName = assetReference.AssetBundle;
            string assetName = assetReference.AssetName;

            return GetAsset<T>(assetBundleName, assetName, trackReferencesForDependencies);
        }
        #endregion

        #region Async Loads
        /// <summary>
        /// Logs and returns null when the bundle name is null or empty, or the asset name is null,
        /// empty or whitespace; a whitespace-only bundle name passes the check.
        /// </summary>
        public AssetBundleLoadAsyncOperation<T> GetAsset<T>(string assetBundleName, string assetName, bool trackReferencesForDependencies = false) where T : Object
        {
            AssetBundleLoadAsyncOperation<T> operation = null;

            if (!string.IsNullOrEmpty(assetBundleName) && !string.IsNullOrWhiteSpace(assetName))
            {
                T loadedAsset = (T)null;
                // The cache is keyed by asset name only, so a cached asset is returned whichever
                // bundle was asked for.
                if (_resourceCache.ContainsAssets(assetName))
                {
                    loadedAsset = _resourceCache.GetAsset<T>(assetName);
                    operation = new CachedAssetLoadedOperation<T>(loadedAsset);
                }

                // Also catches a cache key whose stored value comes back null as T, which then
                // falls through to a fresh bundle load.
                if(loadedAsset == null)
                {
                    operation = _assetBundleService.GetAssetAsync<T>(assetBundleName, assetName, true, trackReferencesForDependencies);
                }
            }
            else
            {
                _logger.LogError("No asset found to load! AssetBundle: {0} AssetName: {1}", assetBundleName, assetName);
            }
            return operation;
        }

        /// <summary>
        /// Yields the operation so the coroutine resumes after it completes; when either argument
        /// is null it ends without calling or logging anything.
        /// </summary>
        private IEnumerator LoadAsset<T>(string assetName, AssetBundleLoadAsyncOperation<T> operation, AssetLoadedHandler<T> onAssetLoaded) where T : Object
        {
            if (operation != null && onAssetLoaded != null)
            {
                yield return operation;

                T asset = operation.Asset;
                if (asset != null)
                {
                    onAssetLoaded(asset, true);
                    yield break;
                }
                _logger.LogError("Loading asset is null! AssetName: {0} Type: {1}", assetName, typeof(T));
            }
            yield break;
        }

        #endregion

        #region Scenes
        /// <summary>
        /// Polls IsDone once per frame; when either argument is null the coroutine ends at once
        /// without calling the handler.
        /// </summary>
        private IEnumerator LoadScene(AssetBundleAsyncOperation sceneOperation, SceneLoadedHandler onLevelLoaded)
        {
            if (sceneOperation != null && onLevelLoaded != null)
            {
                while (!sceneOperation.IsDone())
                {
                    yield return null;
                }
                onLevelLoaded();
                yield break;
            }
            yield break;
        }
        #endregion

        #region Multiple Assets
        /// <summary>
        /// Loads the pairs one after another, each waiting for the previous one, and fills a result
        /// array matching the input's length and order. Null pairs and null operations leave null
        /// slots, so three pairs with the second null give [asset, null, asset]. The handler runs
        /// once, after the last pair.
        /// </summary>
        private IEnumerator LoadAssets<T>(Tuple<string, string>[] assets, AssetsLoadedHandler<T> onAssetLoaded) where T : Object
        {
            if (assets != null && onAssetLoaded != null && _assetBundleService != null)
            {
                T[] loadedAssets = new T[assets.Length];
                for (int i = 0; i < assets.Length; i++)
                {
                    if (assets[i] != null)
                    {
                        string assetBundleName = assets[i].First;
                        string assetName = assets[i].Second;

                        AssetBundleLoadAsyncOperation<T> operation = _assetBundleService.GetAssetAsync<T>(assetBundleName, assetName, true);

                        yield return operation;

                        if(operation != null )
                        {
                            loadedAssets[i] = operation.Asset;
                        }
                    }
                }
                onAssetLoaded(loadedAssets);
            }
        }

        /// <summary>
        /// Unlike the single-asset path, this never checks the resource cache. With no coroutine
        /// service it does nothing and logs nothing.
        /// </summary>
        public void GetAssets<T>(AssetsLoadedHandler<T> onAssetsLoaded, params Tuple<string, string>[] assets) where T : Object
        {
            if (_coroutineService != null)
            {
                _coroutineService.StartCoroutine(LoadAssets(assets, onAssetsLoaded));
            }
        }
        #endregion

        #region Misc
        public bool AssetExists(string assetBundleName, string assetName)
        {
            bool assetExists = false;

            if (_assetBundleService != null)
            {
                assetExists = _assetBundleService.AssetBundleContains(assetBundleName, assetName);
            }

            return assetExists;
        }

        public void GetAllAssets<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : Object
        {
            if (_assetBundleService == null)
            {
                return;
            }

            _assetBundleService.GetAllAssets<T>(assetBundleName, onAssetLoaded);
        }
        #endregion

        #endregion

        #region Sprite Atlases

        /// <summary>
        /// Scans the atlas map linearly for an exact, case-sensitive tag match, and the first match
        /// wins. With no match, the default struct with null fields is returned and an error is
        /// logged, so a null bundle name means not found.
        /// </summary>
        public SpriteAtlasLocation GetSpriteAssetLocation(string spriteAtlasTag)
        {
            // try to find in atlas map
            SpriteAtlasLocation location = new SpriteAtlasLocation();

            if (_spriteAtlasMap != null)
            {
                List<SpriteAtlasLocation> locations = _spriteAtlasMap.Atlases;
                for(int i = 0, count = locations.Count; i < count; i++)
                {
                    SpriteAtlasLocation atlas = locations[i];

                    if( atlas.SpriteAtlasTag == spriteAtlasTag )
                    {
                        location = atlas;
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(location.AsssetBundleName) && string.IsNullOrEmpty(location.SpriteAtlasTag))
            {
                _logger.LogError("Unable to find location data from Tag: {0}", spriteAtlasTag);
            }
            return location;
        }

        #endregion

        #region AssetBundle Recovery

        public  AssetBundleLoadAsyncOperation<T> ReattemptDownload<T>(AssetReference assetReference) where T : Object
        {
            string assetBundleName = assetReference.AssetBundle;
            string assetName = assetReference.AssetName;

            return _assetBundleService.ReattemptDownload<T>(assetBundleName, assetName);
        }

        #endregion

        #region Unloading

        /// <summary>
        /// Does nothing without a bundle service; with unloadDependencies set, the bundle's
        /// dependencies are unloaded along with it.
        /// </summary>
        public void UnloadAssetBundle(string assetBundle, bool unloadDependencies = false)
        {
            if (_assetBundleService == null)
            {
                return;
            }

            if(unloadDependencies)
            {
                _assetBundleService.UnloadAssetBundlesAndDependencies(assetBundle);
            }
            else
            {
                _assetBundleService.UnloadAssetBundle(assetBundle);
            }
            return;
        }

        /// <summary>
        /// Same as the name-based overload, except that a reference failing IsValid(true) is
        /// skipped silently.
        /// </summary>
        public void UnloadAssetBundle(AssetReference assetReference, bool unloadDependencies = false)
        {
            if (_assetBundleService == null)
            {
                return;
            }

            if( assetReference.IsValid( true ) )
            {
                if(unloadDependencies)
                {
                    _assetBundleService.UnloadAssetBundlesAndDependencies(assetReference.AssetBundle);
                }
                else
                {
                    _assetBundleService.UnloadAssetBundle(assetReference.AssetBundle);
                }
            }
            return;
        }

        #endregion

        #region Resource Caching
        /// <summary>
        /// The name given here is the key the GetAsset overloads look up, so later loads of that
        /// name skip Resources and bundles.
        /// </summary>
        public void CacheAsset<T>(string assetName, T asset) where T : Object
        {
            _resourceCache.CacheAsset(assetName, asset);
            return;
        }

        public void CacheAsset<T>(AssetReference assetReference, T asset) where T : Object
        {
            string assetName = assetReference.AssetName;
            _resourceCache.CacheAsset(assetName, asset);
        }

        public void ReleaseAsset<T>(AssetReference assetReference, T asset) where T : Object
        {
            ReleaseAsset(assetReference.AssetName, asset);
        }

        /// <summary>
        /// Removes the cache entry first, then destroys the object unless it is a Material,
        /// ScriptableObject or Sprite, which are left alive. For a Component, the whole GameObject
        /// it sits on is destroyed. A null asset only clears the cache entry.
        /// </summary>
        public void ReleaseAsset<T>(string assetName, T asset) where T : Object
        {
            _resourceCache.ReleaseAsset(assetName);

            if (asset != null)
            {
                if( asset is Material || asset is ScriptableObject || asset is Sprite )
                {
                    return;
                }

                Component component = asset as Component;
                if (component != null)
                {
                    Object.Destroy(component.gameObject);
                }
                else
                {
                    Object.Destroy(asset);
                }
            }
        }
        #endregion

        #endregion

        #region Callbacks
        /// <summary>
        /// Only a reload into the boot scene clears the cache; other reload targets keep cached
        /// assets.
        /// </summary>
        private void OnApplicationReload(SceneLocation sceneLocation)
        {
            if( sceneLocation == SceneLocation.Boot )
            {
                _resourceCache.ClearCache();
            }
        }
        #endregion
    }
}
