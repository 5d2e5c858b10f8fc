using System.Diagnostics.CodeAnalysis;
using NorviRio.Core;
using NorviRio.Core.Input;
using Neon.Core.Entities;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.InputDevices;
using IInputDevice = Source.Game.InputDevices.IInputDevice;
using Source.Game.UI.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Overlay {
    public sealed class JoinButtonView : SYBEVANBehaviour, IInitialize, ITickable {
        [Inject]
        public GameplayUIStateChangeSignal GameplayStateChangeSignal {
            get {
                return _gameplayStateChangeSignal;
            }
            set {
                _gameplayStateChangeSignal = value;
            }
        }

        [Inject]
        public RequestJoinSignal RequestJoinSignal {
            get {
                return _requestJoin;
            }
            set {
                _requestJoin = value;
            }
        }

        [Inject]
        IAudioService AudioService {
            get;
            set;
        }

        [Inject]
        IInputDevice InputDevice {
            get;
            set;
        }

        [Inject]
        FTUEService FTUEService {
            get;
            set;
        }

        [Inject]
        GameTimerChangedSignal GameTimerChangedSignal {
            get;
            set;
        }

        [Inject]
        BlockingMessage BlockingMessage {
            get;
            set;
        }

        [Inject]
        IInputController InputController {
            get;
            set;
        }

        [Inject]
        INeonService NeonService {
            get;
            set;
        }

        [Inject]
        GameStateChangedSignal GameStateChangedSignal {
            set {
                _gameStateChangedSignal = value;
            }
        }

        [Inject]
        IArmajetClientService ArmajetClientService {
            set {
                _armajetClientService = value;
            }
        }

        [Inject]
        PostEntitySpawnedSignal PostEntitySpawnedSignal {
            set {
                _postEntitySpawnedSignal = value;
            }
        }

        [Inject]
        EntityDespawnedSignal EntityDespawnedSignal {
            set {
                _entityDespawnedSignal = value;
            }
        }

        /// <summary>
        /// Registration order matters only in that the current game state is read here directly,
        /// because the state-change signal may already have fired before this view existed. The UI
        /// state passed here is Spectating rather than _cachedUIState, which keeps its default
        /// until the first UI state signal arrives.
        /// </summary>
        public void Initialize() {
            if (_gameplayStateChangeSignal != null) {
                _gameplayStateChangeSignal.Register(OnUIStateChanged);
            } else {
                LogError($"failed to inject {nameof(_gameplayStateChangeSignal)}");
            }

            if (_requestJoin == null) {
                LogError("Request Join Signal Failed To Be Injected");
            }

            if (_pressedButton != null) {
                _pressedButton.ButtonPressed += OnButtonPressed;
            } else {
                LogError("Inspector reference to PressedButton not set!");
            }

            if (_disabledButton != null) {
                _disabledButton.ButtonPressed += OnDisabledButtonPressed;
            }

            if (_gameStateChangedSignal != null) {
                _gameStateChangedSignal.Register(OnGameStateChanged);
            } else {
                LogError($"{nameof(_gameStateChangedSignal)} not injected!");
            }

            if (_armajetClientService != null) {
                var gameInstance = _armajetClientService.GameInstance;
                if (gameInstance?.GameMode != null) {
                    _cachedGameState = gameInstance.GameMode.State;
                    // The mode check above guards this call, since HandleVisibility reads the game
                    // instance without a null check.
                    HandleVisibility(_cachedGameState, GameplayUIState.Spectating);

                    var isCustomOrFTUEActive = _armajetClientService.GameInstance.IsCustom || FTUEService.IsActive;

                    if (_joinTimerAnimator != null) {
                        _joinTimerAnimator.gameObject.SetActive(!isCustomOrFTUEActive);
                    }

                    if (_pressedButton != null) {
                        _pressedButton.interactable = isCustomOrFTUEActive;
                    }

                    if (_disabledButton != null) {
                        _disabledButton.gameObject.SetActive(!isCustomOrFTUEActive);
                    }
                }
            } else {
                LogError($"{nameof(_armajetClientService)} not injected!");
            }

            if (_postEntitySpawnedSignal != null) {
                _postEntitySpawnedSignal.Register(OnPostEntitySpawned);
            } else {
                LogError($"{nameof(_postEntitySpawnedSignal)} not injected!");
            }

            if (_entityDespawnedSignal != null) {
                _entityDespawnedSignal.Register(OnEntityDespawned);
            } else {
                LogError($"{nameof(_entityDespawnedSignal)} not injected!");
            }

            GameTimerChangedSignal?.Register(OnTimerChanged);
        }

        /// <summary>
        /// Every handler added in Initialize is removed here so that signals and buttons hold no
        /// reference to a destroyed view.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();

            if (_pressedButton != null) {
                _pressedButton.ButtonPressed -= OnButtonPressed;
            }

            if (_disabledButton != null) {
                _disabledButton.ButtonPressed -= OnDisabledButtonPressed;
            }

            _gameplayStateChangeSignal?.UnRegister(OnUIStateChanged);
            _gameStateChangedSignal?.UnRegister(OnGameStateChanged);
            _postEntitySpawnedSignal?.UnRegister(OnPostEntitySpawned);
            _entityDespawnedSignal?.UnRegister(OnEntityDespawned);
            GameTimerChangedSignal?.UnRegister(OnTimerChanged);
            _gameplayStateChangeSignal = null;
            _requestJoin = null;
            InputDevice = null;
            AudioService = null;
        }

        /// <summary>
        /// Hides the button when there is no game, when a custom game is already in progress, or
        /// while FTUE is active. Otherwise it shows only when the match is below MaxPlayers human
        /// players and the UI state is Pending or Spectating. For example, 8 humans with MaxPlayers
        /// 8 hide it whatever the UI state is.
        /// </summary>
        void HandleVisibility(GameState gameState, GameplayUIState uiState) {
            var game = _armajetClientService.GameInstance;
            var shouldShow = game != null
                             && !(game.IsCustom && gameState.IsInProgress())
                             && !FTUEService.IsActive;

            if (shouldShow) {
                var isFull = game.HumanPlayerCount >= _armajetClientService.MaxPlayers;
                shouldShow = !isFull && (uiState == GameplayUIState.Pending || uiState == GameplayUIState.Spectating);
            }

            _pressedButton.Display(shouldShow);

            // With a gamepad there is no pointer to click, so the button is made the event
            // system's selection when it appears.
            if (shouldShow && InputController.IsGamepadConnected) {
                EventSystem.current.SetSelectedGameObject(_pressedButton.gameObject);
            }
        }

        /// <summary>
        /// Takes the seconds left to join and returns before touching anything in custom or FTUE
        /// games, or when any scene reference is missing. The timer shows only while the match is
        /// in progress, the player may join, the match is not full and time remains. A call with
        /// 12.3 shows the ceiling, 13, formatted by ToDisplayTime.
        /// </summary>
        void UpdateUI(float timerTime) {
            var hideClock = _armajetClientService.GameInstance.IsCustom
                            || FTUEService.IsActive;

            if (hideClock || _pressedButton == null || _joinTimerAnimator == null || _joinTimerText == null || _disabledButton == null) {
                return;
            }

            // update timers
            var isLive = _cachedGameState.IsInProgress();
            var isJoinable = _cachedUIState == GameplayUIState.Pending || _cachedUIState == GameplayUIState.Spectating;

            bool isFull = _armajetClientService.GameInstance.HumanPlayerCount >= _armajetClientService.MaxPlayers;
            var show = !isFull && isJoinable && isLive && timerTime > 0f;

            if (show) {
                _joinTimerText.text = UIUtilities.ToDisplayTime(Mathf.CeilToInt(timerTime));
            }

            // The animator is only written when visibility changes, apart from the first call.
            // That first call is forced because show may equal the default false.
            if (!_hasSetUpTimer || _isJoinTimerShown != show) {
                _joinTimerAnimator.SetBool(ShowParam, show);
                _hasSetUpTimer = true;
                _isJoinTimerShown = show;
            }

            // update buttons
            bool expired = isLive && isJoinable && (timerTime <= 0f || isFull);
            _pressedButton.interactable = !expired;
            _disabledButton.gameObject.SetActive(expired);
        }

        /// <summary>
        /// Adds the fuel cells carried by every pawn to each pickup that is a fuel cell, giving the
        /// total currently in the match.
        /// </summary>
        int GetNumFuelCellsInPlay() {
            int count = 0;

            for (int i = 0; i < _armajetClientService.PawnFacades.Count; i++) {
                count += _armajetClientService.PawnFacades[i].FuelCells;
            }

            for (int i = 0; i < _armajetClientService.PickupFacades.Count; i++) {
                if (_armajetClientService.PickupFacades[i].IsFuelCell) {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Multiplies the shortfall from 5 cells by 8 seconds. With 2 cells in play this is (5 − 2)
        /// × 8 = 24 seconds.
        /// </summary>
        float GetMaxDurationForLastFuelCellBeforeJoinCutoff() {
            var numCellsInPlay = GetNumFuelCellsInPlay();
            var remainingFuelCellsNeeded = 5 - numCellsInPlay;
            var timeInSecondsToLastFuelCellSpawn = remainingFuelCellsNeeded * 8f;

            return timeInSecondsToLastFuelCellSpawn;
        }

        /// <summary>
        /// Fires a join request with no team preference after playing the press sound.
        /// </summary>
        void OnButtonPressed(PressedButton button) {
            AudioService.Play(_joinButtonPressed);

            if (_requestJoin != null) {
                _requestJoin.Fire(GameTeam.None);
            } else {
                LogError("Request Join Signal Failed To Be Fired By the Join Button View Class.");
            }
        }

        void OnDisabledButtonPressed(PressedButton button) {
            BlockingMessage.Display(CannotJoinErrorText, 1.5f);
        }

        void OnSetJoinButtonInteractivitySignal(bool enable) {
            if (!ReferenceEquals(_pressedButton, null)) {
                if (_pressedButton.interactable ^ enable) {
                    _pressedButton.interactable = enable;
                }
            }
        }

        /// <summary>
        /// The UI state is cached so that game-state and entity events can recompute visibility
        /// without their own copy of it.
        /// </summary>
        void OnUIStateChanged(GameplayUIState newUIState) {
            _cachedUIState = newUIState;
            HandleVisibility(_cachedGameState, _cachedUIState);
        }

        void OnGameStateChanged(GameState newState) {
            // The fuel cell cutoff is captured once, on the first move into Progress from
            // Starting or earlier. It is measured against network time so clients agree.
            if (newState == GameState.Progress && _cachedGameState <= GameState.Starting) {
                _timeToLastFuelCellSpawn = GetMaxDurationForLastFuelCellBeforeJoinCutoff();
                _fuelCellTimestamp = NeonService.NetworkTime;
            }

            // The comparison above needs the previous state, so the cache is only overwritten
            // afterwards.
            _cachedGameState = newState;
            HandleVisibility(_cachedGameState, _cachedUIState);
        }

        /// <summary>
        /// Players spawning or despawning change HumanPlayerCount, which decides whether the match
        /// is full.
        /// </summary>
        void OnPostEntitySpawned(INetworkedEntity entity) {
            if (entity is BasePlayerController) {
                HandleVisibility(_cachedGameState, _cachedUIState);
            }
        }

        void OnEntityDespawned(INetworkedEntity entity) {
            if (entity is BasePlayerController) {
                HandleVisibility(_cachedGameState, _cachedUIState);
            }
        }

        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        void OnTimerChanged(double time) {
            var mode = _armajetClientService.GameInstance?.GameMode?.ModeInfo;
            var modeType = mode?.ToGameModeType();

            if (mode == null || modeType == GameModeType.FuelFrenzy) {
                // countdown handled per-frame
                return;
            }

            var totalGameLength = mode.TimeLimit * 60f;
            var effectiveTimeRemaining = JoinTimeout - (totalGameLength - (float) time);
            UpdateUI(effectiveTimeRemaining);
        }

        /// <summary>
        /// Runs every frame but acts only in the FuelFrenzy mode. There it subtracts the network
        /// time since the cutoff was captured and clamps the result at zero. A 24 s cutoff captured
        /// at network time 100 gives 14 s at time 110 and 0 from time 124 onward.
        /// </summary>
        public void Tick() {
            var mode = _armajetClientService.GameInstance?.GameMode?.ModeInfo?.ToGameModeType();

            if (mode == GameModeType.FuelFrenzy) {
                var timeRemaining =
                    Mathf.Clamp(_timeToLastFuelCellSpawn - (float) (NeonService.NetworkTime - _fuelCellTimestamp),
                        0f, _timeToLastFuelCellSpawn);
                UpdateUI(timeRemaining);
            }
        }

        [HeaderAttribute("Scene References")]
        [SerializeField]
        PressedButton _pressedButton;
        [SerializeField]
        PressedButton _disabledButton;
        [SerializeField]
        AudioEvent _joinButtonPressed;
        [SerializeField]
        private Animator _joinTimerAnimator;
        [SerializeField]
        TMP_Text _joinTimerText;

        /// <summary>
        /// Seconds after the match starts, by the game timer, during which a non-FuelFrenzy match
        /// can still be joined.
        /// </summary>
        private const float JoinTimeout = 30f;

        private const string CannotJoinErrorText = "Time to join this match has expired. Please wait to join the next match.";
        /// <summary>
        /// Hashed once so the animator parameter is not looked up by string on every change.
        /// </summary>
        static readonly int ShowParam = Animator.StringToHash("Show");

        private GameState _cachedGameState;
        private GameplayUIState _cachedUIState;
        private GameplayUIStateChangeSignal _gameplayStateChangeSignal;
        private RequestJoinSignal _requestJoin;
        private GameStateChangedSignal _gameStateChangedSignal;
        private IArmajetClientService _armajetClientService;
        private PostEntitySpawnedSignal _postEntitySpawnedSignal;
        private EntityDespawnedSignal _entityDespawnedSignal;
        /// <summary>
        /// Forces the first UpdateUI call to write the animator, after which it is only written
        /// when _isJoinTimerShown differs from the new value.
        /// </summary>
        private bool _hasSetUpTimer;
        private bool _isJoinTimerShown;

        /// <summary>
        /// Countdown length and the network time it started from, both set together in
        /// OnGameStateChanged and read by Tick.
        /// </summary>
        private float _timeToLastFuelCellSpawn;
        private double _fuelCellTimestamp;
    }
}
