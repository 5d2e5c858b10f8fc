/*
 * Test component that starts the resource, API and asset bundle services, then lets inspector
 * buttons spawn and remove avatar prefabs in two variants. Initialize starts Load, which
 * initializes the resource service and connects the API service. It waits for the connect
 * callback, then initializes the asset bundle service with this platform's name and the API's CDN
 * location. Load and unload buttons do nothing until _init is set. Each load instantiates a prefab
 * at a random spot and adds it to a list, and each unload releases the bundle and destroys that
 * list's newest instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Source.Core.AssetBundleServices;
using Source.Core.Attributes;
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using Source.Core.Util;
using Source.Game.Data;
using UnityEngine;

namespace Source.Test.VisualData
{
    public sealed class LoadAssetsTest : SYBEVAN.SYBEVANBehaviour, SYBEVAN.DependencyInjection.IInitialize
    { 
        /// <summary>
        /// Instances spawned by the HR buttons, oldest first; unloads remove from the end.
        /// </summary>
        List<GameObject> _HRAssets;
        List<GameObject> _LRAssets;

        [SYBEVAN.DependencyInjection.Inject]
        public Core.ResourceServices.IResourceService             ResourceService { get; set; }
        [SYBEVAN.DependencyInjection.Inject]
        public Core.WebServices.IAPIService                       ClientAPIService { get; set; }
        [SYBEVAN.DependencyInjection.Inject]
        public Core.AssetBundleServices.IAssetBundleService       AssetBundleService { get; set; }

        public void Initialize()
        {
            _HRAssets = new List<GameObject>();
            _LRAssets = new List<GameObject>();
            StartCoroutine(Load());
        }

        /// <summary>
        /// Gates the buttons; the connect callback sets it, before the asset bundle service has
        /// been initialized, and Load sets it again afterwards.
        /// </summary>
        bool _init = false;

        IEnumerator Load()
        {
            // Load manifest
            ResourceService.Initialize();

            // Connect to the client service
            ClientAPIService.Connect((Response responese) =>
            {
                // Set initalization complete
                _init = true;
                return;
            });

            // Wait until API service is connected before proceeding 
            while (!_init)
            {
                // Polls once per frame until the connect callback sets _init.
                yield return null;
            }

            // Initialize Asset Service
            yield return AssetBundleService.Initialize(PlatformUtility.GetCurrentPlatformName(), ClientAPIService.GetCDNLocation(), ResourceService.ClientManifest);

            // Set initalization complete
            _init = true;
        }

        IEnumerator LoadAsset(AssetBundleLoadAsyncOperation<GameObject> assetBundleLoadAsyncOperation, List<GameObject> collection)
        {
            // Waits for the async load to finish before its Asset is read.
            yield return assetBundleLoadAsyncOperation;
            
            // Instantiate
            GameObject asset = Instantiate(assetBundleLoadAsyncOperation.Asset);
            // Random X in -2..2 and Z in 0..2 at ground height, so repeated spawns don't stack on
            // one spot.
            asset.transform.position = new Vector3(UnityEngine.Random.Range(-2f, 2f), 0f, UnityEngine.Random.Range(0f, 2f));
            collection.Add(asset);
        }

        void DestroyLastAsset(List<GameObject> collection)
        {
            // Does nothing on an empty list; otherwise the newest instance is removed from the
            // list before it is destroyed.
            if (collection.Count > 0)
            {
                GameObject asset = collection[collection.Count - 1];
                collection.Remove(asset);
                Destroy(asset);
            }
        }

        [Button("Load HR Avatar", 0)] public void LoadHRAsset()
        {
            // Ignored until the API service has connected.
            if (!_init) return;

            // Only an AvatarVisualData carries the prefab references; other Visual types do
            // nothing.
            if (_visualAsset is AvatarVisualData avatarAsset)
            {
                var _assetRef = avatarAsset.MenuPrefab;
                // _trackReferences is passed to the resource service on both load and unload.
                StartCoroutine(LoadAsset(ResourceService.GetAsset<GameObject>(_assetRef, _trackReferences), _HRAssets));
            }
        }
        [Button("Unload HR Avatar", 0)] public void UnloadHRAvatar()
        {
            if (!_init) return;

            if (_visualAsset is AvatarVisualData avatarAsset)
            {
                var _assetRef = avatarAsset.MenuPrefab;
                // Releases the bundle for this reference, then destroys the newest HR instance.
                ResourceService.UnloadAssetBundle(_assetRef, _trackReferences);
                DestroyLastAsset(_HRAssets);
            }
        }

        [Button("Load LR Avatar", 10)] public void LoadLRAsset()
        {
            if (!_init) return;

            // Uses _LRAsset and its in-game prefab instead of _visualAsset.
            if (_LRAsset is AvatarVisualData avatarAsset)
            {
                var _assetRef = avatarAsset.InGamePrefab;
                StartCoroutine(LoadAsset(ResourceService.GetAsset<GameObject>(_assetRef, _trackReferences), _LRAssets));
            }
        }

        [Button("Unload LR Avatar", 0)] public void UnloadLRAvatar()
        {
            if (!_init) return;

            if (_LRAsset is AvatarVisualData avatarAsset)
            {
                var _assetRef = avatarAsset.InGamePrefab;
                ResourceService.UnloadAssetBundle(_assetRef, _trackReferences);
                DestroyLastAsset(_LRAssets);
            }
        }

        [Button("Unload all", 10)] void UnloadAll()
        {
            // Runs once per instance present at the start; each call removes one, so the count
            // comes from the loop variable and not the shrinking list.
            for (int i = _LRAssets.Count - 1; i >= 0; i--)
            {
                UnloadLRAvatar();
            }
            for (int i = _HRAssets.Count - 1; i >= 0; i--)
            {
                UnloadHRAvatar();
            }
        }

        /// <summary>
        /// Visual whose MenuPrefab the HR buttons load and unload.
        /// </summary>
        [SerializeField] Visual _visualAsset;
        /// <summary>
        /// Visual whose InGamePrefab the LR buttons load and unload.
        /// </summary>
        [SerializeField] Visual _LRAsset;
        [SerializeField] bool _trackReferences = false;
    }
}
