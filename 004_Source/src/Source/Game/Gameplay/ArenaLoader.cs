/*
 * Loads and unloads arena scenes to follow the current map. When the map-changed signal fires or
 * VerifyMap is called, it looks the map up and unloads the previously recorded arena if the ID
 * differs. If the map's scene is not already present, it records the new ID and asks the resource
 * service to load the arena. The arena-loaded signal fires when loading finishes. Unloading runs
 * as a coroutine: it waits one frame, unloads the scene, waits for that operation, then unloads
 * the arena's asset bundle. Leaving the gameplay scene also unloads the recorded arena.
 * _lastLoadedMapID is the state all of these paths read and write.
 */
using System.Collections;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using Source.Core.AssetBundleServices;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using System;
using SYBEVAN.Logging;
using UnityEngine;

namespace Source.Game.Gameplay
{
    public sealed class ArenaLoader : IDisposable
    {
        /// <summary>
        /// Marks that no arena is currently recorded; UnloadArena always sets _lastLoadedMapID to
        /// this value.
        /// </summary>
        private const int InvalidMapID = -1;

        private ISBMLog _logger;
        private IResourceService _resourceService;
        private ISceneLoader _sceneLoader;

        private ArenaLoadedSignal _arenaLoadedSignal;
        private MapChangedSignal _mapChangedSignal;

        private IDataService _dataService;

        /// <summary>
        /// This field starts at 0, not InvalidMapID. So the first change to any map other than 0
        /// calls UnloadArena(0), which only unloads something if GetMap(0) returns a map.
        /// </summary>
        private int _lastLoadedMapID;

        private ICoroutine _coroutine;

        public ArenaLoader(ISBMLog logger, IResourceService resourceService, ISceneLoader sceneLoader,
            ArenaLoadedSignal arenaLoadedSignal, MapChangedSignal mapChangedSignal, IDataService dataService, ICoroutine coroutine)
        {
            _logger = logger;
            _resourceService = resourceService;
            _sceneLoader = sceneLoader;

            _arenaLoadedSignal = arenaLoadedSignal;
            _mapChangedSignal = mapChangedSignal;

            _dataService = dataService;
            _coroutine = coroutine;

            if (_resourceService == null) { _logger.LogError("Resource service not found!"); }

            // The scene and map subscriptions made here are removed in Dispose.
            if (_sceneLoader != null) { _sceneLoader.SceneChanged += OnSceneChanged; }
            else { _logger.LogError("Scene loader not found!"); }

            if (_arenaLoadedSignal == null) { _logger.LogError("Arena loaded signal not found!"); }

            if (_mapChangedSignal != null) { _mapChangedSignal.Event += OnMapChanged; }
            else { _logger.LogError("Map changed signal not found!"); }

            if(_dataService == null) { _logger.LogError("Data service not found!"); }

            if (_coroutine == null) { _logger.LogError("Coroutine service is not found!"); }
        }

        public int LastLoadedMapID => _lastLoadedMapID;

        public void Dispose()
        {
            if (_mapChangedSignal != null) { _mapChangedSignal.Event -= OnMapChanged; }
            if (_sceneLoader != null) { _sceneLoader.SceneChanged -= OnSceneChanged; }

            _logger = null;
            _resourceService = null;
            _arenaLoadedSignal = null;
            _mapChangedSignal = null;
            _dataService = null;
            _sceneLoader = null;

            _coroutine = null;
        }
        
        
        /// <summary>
        /// Runs the same path as a map-change event, so callers can reload the arena for a map if
        /// its scene is absent.
        /// </summary>
        internal void VerifyMap(int mapID)
        {
            OnMapChanged(mapID);
        }

        private void OnMapChanged(int mapID)
        {
            Map map = _dataService.GetMap(mapID);

            if (map != null)
            {
                // Example: with map 3 recorded, a change to 5 unloads 3 and resets the ID to -1,
                // then loads 5 if its scene is missing. A repeat change to 3 skips the unload
                // entirely.
                if (_lastLoadedMapID != mapID) { UnloadArena(_lastLoadedMapID); }

                // The ID is recorded only when a load is requested. If the new map's scene is
                // already present after a different arena was unloaded, _lastLoadedMapID stays at
                // -1.
                if (!_sceneLoader.HasScene(map.Asset))
                {
                    _lastLoadedMapID = mapID;
                    _resourceService.LoadArena(map.Asset, true, true, OnArenaLoaded);
                }
            }
        }

        private void OnArenaLoaded()
        {
            _arenaLoadedSignal.Fire();
        }

        private IEnumerator ReleaseArena(Map map, string assetBundle)
        {
            // Defers the unload by one frame, so it does not run in the same frame as the call
            // that started it.
            yield return null;

            AsyncOperation operation = _sceneLoader.UnloadScene(map.Asset);

            // Waiting for the scene unload to finish means the asset bundle is released only after
            // the scene using it is gone.
            yield return operation;

            _resourceService.UnloadAssetBundle(assetBundle, true);
        }

        private void UnloadArena(int mapID)
        {
            Map map = _dataService.GetMap(mapID);

            if (map != null)
            {
                // The bundle name is derived from the arenas bundle type and the map's asset name,
                // so it must match the name the arena was loaded under.
                string assetBundle = AssetBundleUtility.GetAssetBundleName(AssetBundleType.arenas, map.Asset);
                _coroutine.StartCoroutine(ReleaseArena(map, assetBundle));
            }

            // The ID is reset even when the map lookup fails and nothing is unloaded.
            _lastLoadedMapID = InvalidMapID;
        }

        private void OnSceneChanged(string oldScene, string newScene)
        {
            // Only a transition away from the gameplay scene triggers an unload; other scene
            // changes are ignored.
            if (oldScene == SceneNames.Gameplay)
            {
                Map map = _dataService.GetMap(_lastLoadedMapID);

                if (map != null)
                {
                    // Looking the map up first means an invalid or -1 ID is skipped rather than
                    // passed to UnloadArena.
                    UnloadArena(map.ID);
                }
            }
        }
    }
}
