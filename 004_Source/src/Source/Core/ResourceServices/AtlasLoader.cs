using System.Collections;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.AssetBundleServices;
using Source.Core.Scenes;
using UnityEngine.U2D;

namespace Source.Core.ResourceServices
{
    // NOTE FOR SYBEVAN: This pattern led to significant slow down with InstantiateAsync because scene load was blocked for SpriteAtlas being loaded.
    // This is because SpriteAtlasManager requires main thread runtime assetbundle load of generic assets
    public sealed class AtlasLoader : SYBEVANBehaviour, IAtlasLoader, IInitialize
    {
        private IAssetBundleService _assetBundleService;
        private IResourceService _resourceService;

        [Inject]
        public IAssetBundleService AssetBundleService
        {
            get { return _assetBundleService; }
            set { _assetBundleService = value; }
        }

        [Inject]
        public IResourceService ResourceService
        {
            get { return _resourceService; }
            set { _resourceService = value; }
        }

        [Inject] private ISceneLoader SceneLoader { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Register the atlasRequested callback.
            SpriteAtlasManager.atlasRequested += OnSpriteAtlasRequested;
        }

        public void Initialize()
        {
            if (_assetBundleService == null)
            {
                LogError("asset bundle service not initialized!");
            }

            if (_resourceService == null)
            {
                LogError("ResourceService is null");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unregister from the atlasRequested callback.
            SpriteAtlasManager.atlasRequested -= OnSpriteAtlasRequested;

            _assetBundleService = null;
            _resourceService = null;
            SceneLoader = null;
        }

        private IEnumerator LoadAtlas(string tag, System.Action<SpriteAtlas> onAtlasLoaded)
        {
            if (_assetBundleService != null)
            {
                // Blocks until both bundle and resource services are ready. With a null resource
                // service this dereferences it.
                while (!_assetBundleService.Loaded || !_resourceService.Initialized)
                    yield return null;

                SpriteAtlasLocation spriteatlasLocation = _resourceService.GetSpriteAssetLocation(tag);

                // NOTE: Wait in case a Scene is actively loading, because SpriteAtlasManager will pause the unity main thread while calling new AssetBundle(assettreePath)
                // NOTE FOR SYBEVAN: This wait will massively slow down Scene load because we will not load individual scenes asynchronously
                while (SceneLoader.IsLoading)
                {
                    yield return null;
                }

                // With no bundle name the callback is never invoked, and the atlas stays
                // unresolved.
                if (!string.IsNullOrEmpty(spriteatlasLocation.AsssetBundleName))
                {
                    AssetBundleLoadAsyncOperation<SpriteAtlas> operation = _assetBundleService.GetAssetAsync<SpriteAtlas>(spriteatlasLocation.AsssetBundleName, tag, false, false);

                    // Wait for the load to finish.
                    while (!operation.IsDone())
                        yield return null;

                    try
                    {
                        // Checked after IsDone was already called on operation, so a null here
                        // would have thrown earlier.
                        if (operation != null)
                        {
                            SpriteAtlas atlas = operation.Asset as SpriteAtlas;

                            // Pass the loaded asset back via the callback delegate
                            onAtlasLoaded?.Invoke(atlas);
                        }
                        else
                        {
                            LogError("Unable to get assetbundle for {0}! Location: {1}", tag, spriteatlasLocation);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        _logger.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Unity asks for late-bound atlases through this event. The coroutine must call
        /// onAtlasLoaded once loading finishes.
        /// </summary>
        private void OnSpriteAtlasRequested(string tag, System.Action<SpriteAtlas> onAtlasLoaded)
        {
            // Load the atlas asynchronously.
            StartCoroutine(LoadAtlas(tag, onAtlasLoaded));
        }
    }
}
