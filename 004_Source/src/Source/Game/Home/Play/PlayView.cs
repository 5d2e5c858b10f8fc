/*
 * Drives the home play panel. It wires the play, custom-games and loopback buttons according to
 * build feature flags and offline mode, and reacts to connection signals and game-state changes.
 * Initialize subscribes to signals and button events; OnDestroy reads the same settings to pick
 * which handlers to remove, then clears the signal references. Request signals disable the join
 * buttons and failure signals enable them again. A game-state change loads the gameplay scene
 * additively, except GameOver, which pushes the lobby screen.
 */
using NorviRio.Core;
using Neon.Core.Client;
using Neon.Core.IO;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Signals;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.Signals;
using SYBEVAN.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Source.Game.Home.Play
{
    public sealed class PlayView : SYBEVAN.SYBEVANBehaviour, IPlayView, IInitialize
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;
        
        [SerializeField]
        private PressedButton _playButton;
        
        [SerializeField]
        private PressedButton _customGamesButton;

        [SerializeField]
        private PressedButton _loopbackButton;
        
        [SerializeField]
        private AudioEvent _playButtonPressed;

        /// <summary>
        /// Last state received in OnGameStateChanged; it is read only there.
        /// </summary>
        private GameState _currentState;

        /// <summary>
        /// Raised by OnPlaylistSelected with the chosen button's Playlist; PlayController
        /// subscribes to it through IPlayView.
        /// </summary>
        public event UIElementHandler<Playlist> PlaylistSelected;

        /// <summary>
        /// Display sets alpha to exactly 0 or 1, so this tracks Display. A missing canvas group
        /// reads as not visible.
        /// </summary>
        public bool Visible => _canvasGroup != null && _canvasGroup.alpha > 0;

        [SYBEVAN.DependencyInjection.Inject] private IClientAPIService APIService { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private INeonService NeonService { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private BuildSettings BuildSettings { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private JoinedRoomSignal JoinedRoom { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private GameplaySceneVisibleSignal GameplaySceneVisible { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private ISceneLoader SceneLoader { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private Source.Core.ArmajetClientService.GameStateChangedSignal GameStateChangedSignal { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private ConnectedToServerSignal ConnectedToServerSignal { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private RequestingGameSignal RequestingGameSignal { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private ConnectionFailedSignal ConnectionFailedSignal { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private UserSettingsData UserSettingsData { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private IAudioService AudioService { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private IPlayerCache PlayerCache { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private TelemetryService TelemetryService { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private GameplayStartRequestedSignal GameplayStartRequested { get; set; }
        
        public void Initialize()
        {
            if (JoinedRoom != null)
            {
                JoinedRoom.Register(OnJoinedRoom);
            }
            else
            {
                LogError("JoinedRoom signal not injected");
            }
            
            if (GameplaySceneVisible == null)
            {
                LogError("Gameplay Scene Visible signal failed to be injected");
            }
            
            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Event += OnGameStateChanged;
            }
            else
            {
                LogError("Game state changed signal not found!");
            }
            
            if (APIService == null)
            {
                LogError("Api Service is null!!");
            }
            
            if (_customGamesButton != null)
            {
                // BuildSettings and UserSettingsData are dereferenced without checks, so both must
                // be injected before Initialize. Custom games need the feature flag and online
                // mode together; otherwise the button is hidden.
                if (BuildSettings.FeatureSettings.CustomGames && UserSettingsData.OfflineMode == false)
                {
                    _customGamesButton.ButtonPressed += OnCustomGamesButtonPressed;
                }
                else
                {
                    _customGamesButton.gameObject.SetActive(false);
                }
            }
            else
            {
                LogError($"{nameof(PlayView)}: {nameof(_customGamesButton)} is null!");
            }

            if (_loopbackButton != null)
            {
                // Loopback depends only on the feature flag, not on offline mode.
                if (BuildSettings.FeatureSettings.Loopback)
                {
                    _loopbackButton.ButtonPressed += OnLoopbackButtonPressed;
                }
                else
                {
                    _loopbackButton.gameObject.SetActive(false);
                }
            }
            else
            {
                LogError($"{nameof(PlayView)}: {nameof(_loopbackButton)} is null!");
            }
            

            if (_playButton != null)
            {
                // In offline mode the main play button starts a loopback connection instead of
                // matchmaking. OnDestroy reads OfflineMode again to choose which handler to
                // remove.
                if (UserSettingsData.OfflineMode)
                {
                    _playButton.ButtonPressed += OnLoopbackButtonPressed;
                }
                else
                {
                    _playButton.ButtonPressed += OnMatchmakingButtonPressed;
                }
            }
            else
            {
                LogError($"{nameof(PlayView)}: {nameof(_playButton)} is null!");
            }

            // Null-conditional registration: any signal that was not injected is skipped without
            // an error.
            ConnectedToServerSignal?.Register(OnConnectedToServer);
            RequestingGameSignal?.Register(OnRequestingGame);
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Mirrors the Initialize branches so each button loses the handler it was given.
            if (_playButton != null)
            {
                if (UserSettingsData.OfflineMode)
                {
                    _playButton.ButtonPressed -= OnLoopbackButtonPressed;
                }
                else 
                {
                    _playButton.ButtonPressed -= OnMatchmakingButtonPressed;
                }
            }

            if (_customGamesButton != null)
            {
                if (BuildSettings.FeatureSettings.CustomGames)
                {
                    _customGamesButton.ButtonPressed -= OnCustomGamesButtonPressed;
                }
            }

            if (_loopbackButton != null)
            {
                if (BuildSettings.FeatureSettings.Loopback)
                {
                    _loopbackButton.ButtonPressed -= OnLoopbackButtonPressed;
                }
            }
            
            if (JoinedRoom != null)
            {
                JoinedRoom.UnRegister(OnJoinedRoom);
            }

            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Event -= OnGameStateChanged;
            }
            
            RequestingGameSignal?.UnRegister(OnRequestingGame);
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);
            
            // The references are dropped only after the UnRegister calls above, which still need
            // them.
            RequestingGameSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;
            NeonService = null;
            JoinedRoom = null;
            GameplaySceneVisible = null;
            SceneLoader = null;
            RequestActiveMenuSignal = null;
        }

        private void SetJoinButtonsInteractable(bool newIsInteractable)
        {
            // All three buttons are used without null checks, so they must be assigned before any
            // request or failure signal fires.
            _playButton.interactable = newIsInteractable;
            _loopbackButton.interactable = newIsInteractable;
            _customGamesButton.interactable = newIsInteractable;
        }

        public void Display(bool show = true)
        {
            if (_canvasGroup != null)
            {
                // All three values change together, so a hidden panel neither shows nor catches
                // clicks.
                _canvasGroup.interactable = show;
                _canvasGroup.blocksRaycasts = show;
                _canvasGroup.alpha = show ? 1f : 0f;
            }
        }

        public void SetParent(Transform parent)
        {
            if (_transform != null)
            {
                // worldPositionStays is false, so the panel keeps its local layout under the new
                // parent; the scale is then reset to one.
                _transform.SetParent(parent, false);
                _transform.localScale = Vector3.one;
            }
        }

        public void AddPlaylist(PlaylistButton button)
        {
            
        }
        
        private void OnRequestingGame()
        {
            // Disables every join path while a game request is pending. OnConnectionFailed and
            // OnRequestingGameFailed enable them again.
            SetJoinButtonsInteractable(false);
        }

        private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
        {
            SetJoinButtonsInteractable(true);
        }

        private void OnRequestingGameFailed(string message)
        {
            SetJoinButtonsInteractable(true);
        }

        private void OnJoinedRoom(DataReader.ReaderState state, DataReader reader)
        {
            // Only sets the reader to the state passed with the signal; no room data is read here.
            reader.SetState(state);
        }
        
        private void OnConnectedToServer()
        {
            _logger.Log("Connected to neon!");
        }
        
        private void OnCustomGamesButtonPressed(PressedButton button)
        {
            AudioService.Play(_playButtonPressed);
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.CustomGames);
        }
        
        private void OnMatchmakingButtonPressed(PressedButton button)
        {
            // Fires the start request before the sound and telemetry. The region comes from the
            // cached profile, so PlayerCache.UserData.Profile must already be loaded.
            GameplayStartRequested?.Fire();

            AudioService.Play(_playButtonPressed);
            TelemetryService.PressPlay();
            NeonService.ConnectViaMatchmaking(PlayerCache.UserData.Profile.Region);
        }

        private void OnLoopbackButtonPressed(PressedButton button)
        {
            AudioService.Play(_playButtonPressed);
            NeonService.ConnectToLoopback();
        }
        
        /// <summary>
        /// Presses from buttons that are not PlaylistButton are ignored. A PlaylistButton forwards
        /// its Data, which is null if Configure never got a playlist.
        /// </summary>
        private void OnPlaylistSelected(PressedButton element)
        {
            if (element is PlaylistButton)
            {
                PlaylistButton button = element as PlaylistButton;
                PlaylistSelected?.Invoke(button.Data);
            }
        }

        private void OnGameStateChanged(GameState gameState)
        {
            _currentState = gameState;

            // Every state except GameOver asks for an additive gameplay scene load, so each such
            // change makes a LoadScene call. GameOver instead pushes the lobby screen.
            if (_currentState != GameState.GameOver)
            {
                SceneLoader?.LoadScene(SceneNames.Gameplay, LoadSceneMode.Additive);
            }
            else
            {
                RequestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.Lobby, false);
            }
        }
    }
}
