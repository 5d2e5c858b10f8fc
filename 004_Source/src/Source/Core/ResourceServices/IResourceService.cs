/*
 * Declares how the client loads scenes and assets in three styles: a direct return (GetAsset by
 * path), returned async operation objects (LoadLevelAsyncOperation,
 * AssetBundleLoadAsyncOperation<T>), and callbacks through the delegates declared here. Assets are
 * addressed by path, by bundle and asset name, or by AssetReference. Several operations, including
 * GetAsset, CacheAsset, ReleaseAsset and UnloadAssetBundle, come in both a string form and an
 * AssetReference form.
 */
using Source.Core.AssetBundleServices;
using System;
using UnityEngine;
using SYBEVAN.Tuples;
using Source.Game.Data;
namespace Source.Core.ResourceServices
{
    /// <summary>
    /// Takes no arguments, unlike the two-string SceneLoadedHandler in Source.Core.Scenes; a file
    /// importing both namespaces must qualify the name.
    /// </summary>
    public delegate void SceneLoadedHandler();
    public delegate void AssetLoadedHandler<T>(T asset, bool fullyLoaded) where T : UnityEngine.Object;
    public delegate void AssetsLoadedHandler<T>(params T[] assets) where T : UnityEngine.Object;
    public delegate void AssetsFoundHandler<T>(T[] assetsFound) where T : UnityEngine.Object;

    public interface IResourceService : IDisposable
    {
        ClientManifest ClientManifest { get; }
        bool Initialized { get; }
        void Initialize();
        void LoadArena(string sceneName, bool additive, bool allowSceneActivation, SceneLoadedHandler onLevelLoaded);
        LoadLevelAsyncOperation LoadArena(string sceneName, bool additive, bool allowSceneActivation);
        void UnloadAssetBundle(string assetBundleName, bool unloadDependencies = true);
        void UnloadAssetBundle(AssetReference assetReference, bool unloadDependencies = true);
        T GetAsset<T>(string assetPath) where T : UnityEngine.Object;
        void GetAsset<T>(AssetReference assetReference, AssetLoadedHandler<T> onAssetLoaded) where T : UnityEngine.Object;
        AssetBundleLoadAsyncOperation<T> GetAsset<T>(string assetBundleName, string assetName, bool trackReferencesForDependencies = true) where T : UnityEngine.Object;
        AssetBundleLoadAsyncOperation<T> GetAsset<T>(AssetReference assetReference, bool trackReferencesForDependencies = true) where T : UnityEngine.Object;
        void GetAssets<T>(AssetsLoadedHandler<T> onAssetsLoaded, params SYBEVAN.Tuples.Tuple<string, string>[] assets) where T : UnityEngine.Object;
        bool AssetExists(string assetBundleName, string assetName);
        void GetAllAssets<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : UnityEngine.Object;
        SpriteAtlasLocation GetSpriteAssetLocation(string spriteAtlasTag);
        void CacheAsset<T>(string assetName, T asset) where T : UnityEngine.Object;
        void CacheAsset<T>(AssetReference assetReference, T asset) where T : UnityEngine.Object;
        /// <summary>
        /// The default asset = null compiles because T is constrained to UnityEngine.Object, a
        /// class. As with every optional value on an interface, callers going through
        /// IResourceService get the default written here, whatever an implementation declares.
        /// </summary>
        void ReleaseAsset<T>(string assetName, T asset = null) where T : UnityEngine.Object;
        void ReleaseAsset<T>(AssetReference assetReference, T asset = null) where T : UnityEngine.Object;
        AssetBundleLoadAsyncOperation<T> ReattemptDownload<T>(AssetReference assetReference) where T : UnityEngine.Object;
    }
}
