/*
 * Turns a playlist chosen in the injected play view into a quick-match connection through the Neon
 * service. Dependencies arrive through injected properties backed by private fields. Initialize
 * subscribes to the view's PlaylistSelected event and logs each missing dependency. Dispose
 * unsubscribes first and then drops every reference, including NeonService.
 */
using NorviRio.Core;
using Source.Core.NeonService;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.UI;
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Game.Home.Play
{
    public sealed class PlayController : IPlayController
    {
        /// <summary>
        /// Every missing-dependency report in Initialize goes through this logger, so it must be
        /// injected before Initialize runs.
        /// </summary>
        private SYBEVAN.Logging.ISBMLog _logger;
        private SYBEVAN.DependencyInjection.Factories.IFactory<PlaylistButton> _playlistButtonFactory;
        private IPlayView _view;
        private ICoroutine _coroutineService;
        private ISceneLoader _sceneLoader;
        private IResourceService _resourceService;
        private IDataService _dataService;

        [SYBEVAN.DependencyInjection.Inject]
        public SYBEVAN.Logging.ISBMLog Logger {
            get => _logger;
            set => _logger = value;
        }

        /// <summary>
        /// Has no backing field or Initialize check; OnPlaylistSelected calls it directly.
        /// </summary>
        [SYBEVAN.DependencyInjection.Inject] private INeonService NeonService { get; set; }

        [SYBEVAN.DependencyInjection.Inject]
        public SYBEVAN.DependencyInjection.Factories.IFactory<PlaylistButton> PlaylistButtonFactory {
            get => _playlistButtonFactory;
            set => _playlistButtonFactory = value;
        }

        [SYBEVAN.DependencyInjection.Inject]
        public IPlayView View {
            get => _view;
            set => _view = value;
        }

        [SYBEVAN.DependencyInjection.Inject]
        public ISceneLoader SceneLoader {
            get => _sceneLoader;
            set => _sceneLoader = value;
        }
        
        [SYBEVAN.DependencyInjection.Inject]
        public IResourceService ResourceService
        {
            get => _resourceService;
            set => _resourceService = value;
        }

        [SYBEVAN.DependencyInjection.Inject]
        public ICoroutine CoroutineService {
            get => _coroutineService;
            set => _coroutineService = value;
        }

        [SYBEVAN.DependencyInjection.Inject]
        public IDataService DataService {
            get => _dataService;
            set => _dataService = value;
        }

        public void Initialize()
        {
            if (_view != null)
            {
                _view.PlaylistSelected += OnPlaylistSelected;
            }
            else
            {
                _logger.LogError("Playlist view reference not injected!");
            }

            // These checks only log. Initialize carries on, so a missing dependency surfaces later
            // where it is used.
            if (_playlistButtonFactory == null)
            {
                _logger.LogError("Playlist button factory not injected!");
            }
            
            if (_sceneLoader == null)
            {
                _logger.LogError("Scene loader reference not injected!");
            }

            if (_resourceService == null)
            {
                _logger.LogError("resource service not injected!");
            }

            if (_dataService == null)
            {
                _logger.LogError("Data service not injected!");
            }
        }

        public void Dispose()
        {
            if (_view != null)
            {
                // Unsubscribing has to happen before _view is nulled below; otherwise the view
                // would keep a handler pointing at this disposed controller.
                _view.PlaylistSelected -= OnPlaylistSelected;
            }
            
            _logger = null;
            _playlistButtonFactory = null;
            _view = null;
            _coroutineService = null;
            _sceneLoader = null;
            _resourceService = null;
            _dataService = null;
            NeonService = null;
        }
        
        private void OnPlaylistSelected(Playlist playlist)
        {
            // No selection state is kept here, so each PlaylistSelected event makes its own
            // QuickMatchConnect call.
            NeonService.QuickMatchConnect(playlist.ID, null);
        }
        
    }
}
