/*
 * Keeps a list of the Prop objects found in the loaded scene and has each one render against the
 * scene camera on every late tick. The list is rebuilt whenever the arena-loaded signal fires or
 * the scene loader reports a scene change. Each rebuild empties the list and refills it from a
 * scene-wide search. The constructor subscribes to both events, and Dispose unsubscribes and
 * empties the list. The installer binds the class as a non-lazy singleton, so it is built and
 * subscribed as soon as the container is set up.
 */
using System;
using System.Collections.Generic;
using SYBEVAN;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;
using Source.Core.Scenes;
using Source.Game.Cameras;
using UnityEngine;

namespace Source.Game.Graphics
{
    public class PropRenderer : ILateTickable, IDisposable
    {
        private ISceneCameras _sceneCameras;
        private ISBMLog _logger;

        /// <summary>
        /// This list is filled only by InitProps, so it stays empty, and LateTick renders nothing,
        /// until the first arena load or scene change.
        /// </summary>
        private List<Prop> _props;

        private ArenaLoadedSignal _arenaLoadedSignal;
        private ISceneLoader _sceneLoader;
        
        public PropRenderer(ISceneCameras sceneCameras, ISBMLog logger, ISceneLoader sceneLoader, ArenaLoadedSignal arenaLoadedSignal)
        {
            _logger = logger;
            _sceneCameras = sceneCameras;
            _arenaLoadedSignal = arenaLoadedSignal;
            _sceneLoader = sceneLoader;
            
            // Safety null check
            if (_sceneCameras == null)
            {
                // The missing camera source is only logged, and construction goes on.
                _logger.LogError("_sceneCameras failed to be injected into PropRenderer");
            }

            if (_arenaLoadedSignal != null)
            {
                _arenaLoadedSignal.Register(OnArenaLoaded);
            }
            else
            {
                _logger.LogError("_arenaLoadedSignal failed to be injected");
            }
            
            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged += OnSceneChanged;
            }
            else
            {
                _logger.LogError("_sceneLoader failed to be injected");
            }

            _props = new List<Prop>();
        }

        public void Dispose()
        {
            if (_arenaLoadedSignal != null)
            {
                _arenaLoadedSignal.UnRegister(OnArenaLoaded);
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged -= OnSceneChanged;
            }

            // After unsubscribing, the list is emptied and the injected references are dropped.
            ClearProps();

            _sceneCameras = null;
            _sceneLoader = null;
            _arenaLoadedSignal = null;
        }

        public void LateTick()
        {
            if (_props != null)
            {
                for (int i = 0; i < _props.Count; i++)
                {
                    Prop prop = _props[i];
                    // The camera is read fresh on every frame, so a camera swap takes effect
                    // without rebuilding the list.
                    prop.RenderProp(_sceneCameras.SceneCamera);
                }
            }
        }
        
        private void OnArenaLoaded()
        {
            InitProps();
        }
        
        /// <summary>
        /// Both scene names are ignored, so any scene change triggers a full rescan.
        /// </summary>
        private void OnSceneChanged(string previousScene, string currentScene)
        {
            InitProps();
        }

        private void ClearProps()
        {
            // An empty list needs no slot-by-slot nulling, so it is just cleared.
            if ((_props == null) || (_props.Count <= 0))
            {
                _props.Clear();
                return;
            }

            for (int i = 0; i < _props.Count; i++)
            {
                _props[i] = null;
            }

            _props.Clear();
        }
        
        private void InitProps()
        {
            ClearProps();
            
            // Only active Prop objects are found, so a prop activated later is not picked up until
            // the next rebuild.
            Prop[] foundProps = UnityEngine.Object.FindObjectsOfType<Prop>();

            foreach (Prop prop in foundProps)
            {
                _props.Add(prop);
            }
        }
    }
    
    public class PropRendererInstaller : MonoInstaller
    {
        public override void InstallBindings(SYBEVAN.DependencyInjection.Containers.IContainer container)
        {
            // NonLazy builds the renderer when bindings install, so its subscriptions exist before
            // any arena or scene event fires.
            container.Bind<PropRenderer>().AsSingle<PropRenderer>().NonLazy();
        }
    }
}
