/*
 * Shows a tap-to-respawn prompt after the local player dies and fires the show-loadout signal once
 * the player taps. The constructor subscribes OnLocalPlayerKilled, OnTap and
 * OnGameplayUIStateChanged, and Dispose removes them. A kill starts the ShowRespawn coroutine
 * unless the UI is in round over, spectating or loadout selection. The coroutine waits
 * TapToRespawnDuration seconds, shows the text and fade-in, then polls until OnTap reports a tap.
 * A UI state change into a blocking state, or into Ghosted after the wait, stops the coroutine and
 * hides the text.
 */
using System;
using System.Collections;
using Neon.Core.GameEngine;
using Source.Core.ArmajetClientService;
using Source.Game.Data;
using Source.Game.InputDevices;
using Source.Game.Objects.Pawns;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Settings;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Source.Game.UI.Gameplay.Spawning
{
    public sealed class InGameRespawn : IDisposable
    {
        /// <summary>
        /// Hashed once so SetTrigger gets the integer ID instead of hashing the string on every
        /// call.
        /// </summary>
        private static readonly int FadeIn = Animator.StringToHash("FadeIn");

        private const string DesktopRespawnText = "Click to Respawn";

        private SYBEVAN.Logging.ISBMLog _logger;
        private GameObject _respawnTextGameObject;
        private TextMeshProUGUI _respawnText;
        private Animator _respawnAnimator;
        private LocalPlayerKilledSignal _localPlayerKilledSignal;
        private SYBEVAN.SYBEVANCoroutine _killedRoutine;
        private SYBEVAN.DependencyInjection.ICoroutine _coroutineService;
        private GameplayShowLoadoutSignal _showLoadoutSignal;
        private ITouchInputService _inputService;
        private GameSettings _gameSettings;
        /// <summary>
        /// _timer, _tapped and _canTap are shared between the ShowRespawn coroutine and the OnTap
        /// and OnGameplayUIStateChanged callbacks; ShowRespawn resets all three when it starts.
        /// </summary>
        private float _timer;
        private bool _tapped;
        private GameplayUIStateChangeSignal _gameplayUIStateChanged;
        private bool _canTap;
        /// <summary>
        /// Last state received from the UI state signal; it keeps the enum's default value until
        /// the first signal arrives.
        /// </summary>
        private GameplayUIState _gameState;

        [SYBEVAN.DependencyInjection.Inject] private IArmajetClientService ArmajetClientService { get; set; }

        /// <summary>
        /// Stores the dependencies and subscribes to the kill signal, touch-down input and UI state
        /// signal. A null dependency is logged, and a subscription is made only when its source is
        /// non-null. Dispose must run to remove these subscriptions.
        /// </summary>
        public InGameRespawn(SYBEVAN.Logging.ISBMLog logger, TextMeshProUGUI respawnText, Animator respwawnAnimator,
            LocalPlayerKilledSignal localPlayerKilledSignal, SYBEVAN.DependencyInjection.ICoroutine coroutineService,
            GameplayShowLoadoutSignal gameplayShowLoadout, ITouchInputService touchInputService, GameSettings gameSettings, GameplayUIStateChangeSignal gameplayUIStateChange)
        {
            _logger = logger;
            _respawnText = respawnText;
            _respawnTextGameObject = _respawnText.gameObject;
            _respawnAnimator = respwawnAnimator;
            _localPlayerKilledSignal = localPlayerKilledSignal;
            _coroutineService = coroutineService;
            _showLoadoutSignal = gameplayShowLoadout;
            _inputService = touchInputService;
            _gameSettings = gameSettings;
            _gameplayUIStateChanged = gameplayUIStateChange;

            if (_respawnTextGameObject == null)
            {
                _logger.LogError("Respawn text is not found!");
            }

            if (_respawnAnimator == null)
            {
                _logger.LogError("Fade tween is not found!");
            }

            if (_localPlayerKilledSignal != null)
            {
                _localPlayerKilledSignal.Register(OnLocalPlayerKilled);
            }
            else
            {
                _logger.LogError("Player kill signal not found!");
            }

            if (_coroutineService == null)
            {
                _logger.LogError("Coroutine service not found!");
            }

            if (_showLoadoutSignal == null)
            {
                _logger.LogError("Show loadout signal not found!");
            }

            if (_inputService != null)
            {
                _inputService.TouchDown += OnTap;
            }
            else
            {
                _logger.LogError("Input service not found!");
            }

            if (_gameSettings == null)
            {
                _logger.LogError("Game settings not found!");
            }

            if (_gameplayUIStateChanged != null)
            {
                _gameplayUIStateChanged.Register(OnGameplayUIStateChanged);
            }
            else
            {
                _logger.LogError("Gameplay UI state signal not found!");
            }
        }

        /// <summary>
        /// Undoes the constructor's three subscriptions and stops a running respawn coroutine
        /// before dropping the references.
        /// </summary>
        public void Dispose()
        {
            if (_localPlayerKilledSignal != null)
            {
                _localPlayerKilledSignal.UnRegister(OnLocalPlayerKilled);
            }

            if (_killedRoutine != null && _killedRoutine.IsRunning)
            {
                _killedRoutine.Stop();
            }

            if (_inputService != null)
            {
                _inputService.TouchDown -= OnTap;
            }

            if (_gameplayUIStateChanged != null)
            {
                _gameplayUIStateChanged.UnRegister(OnGameplayUIStateChanged);
            }

            _localPlayerKilledSignal = null;
            _respawnAnimator = null;
            _killedRoutine = null;
            _coroutineService = null;
            _showLoadoutSignal = null;
            _inputService = null;
            _gameSettings = null;
            _gameplayUIStateChanged = null;
        }

        private IEnumerator ShowRespawn()
        {
            _timer = 0f;
            _tapped = false;
            _canTap = false;
            // The timer starts at 0 and grows by the frame delta after each yield, so the loop
            // exits on the first frame where the total exceeds the duration. With a duration of 2
            // and 0.5 s frames, it exits after the fifth frame at 2.5 s. A duration of 0 still
            // waits one frame.
            while (_timer <= _gameSettings.GameplayUISettings.TapToRespawnDuration)
            {
                yield return null;
                _timer += Time.deltaTime;
            }

            if (_respawnAnimator != null)
            {
                // Taps are accepted only from here on, so taps made during the wait are ignored.
                _canTap = true;
                ShowRespawnText(true);

                if (_respawnAnimator.isActiveAndEnabled)
                {
                    _respawnAnimator.SetTrigger(FadeIn);
                }
            }

            // Polled once per frame; OnTap is what sets _tapped.
            while (!_tapped)
            {
                yield return null;
            }
            
            // After the tap the prompt is hidden and the show-loadout signal is fired.
            ShowRespawnText(false);

            _showLoadoutSignal?.Fire();
        }
        
        private void ShowRespawnText(bool show)
        {
            if (_respawnTextGameObject != null)
            {
                _respawnTextGameObject.SetActive(show);
            }
        }

        /// <summary>
        /// Round over, spectating and loadout selection suppress the prompt, both when a kill
        /// arrives and when the state changes.
        /// </summary>
        private bool IsBlockedByGameState()
        {
            return _gameState == GameplayUIState.RoundOver || _gameState == GameplayUIState.Spectating ||
                   _gameState == GameplayUIState.SelectLoadout;
        }

        /// <summary>
        /// Stops the coroutine but leaves the text as it is; DisableInGameRespawnMessage also hides
        /// the text.
        /// </summary>
        private void DisableRespawnMessageRoutine()
        {
            if (_killedRoutine != null && _killedRoutine.IsRunning)
            {
                _killedRoutine.Stop();
            }
        }

        public void DisableInGameRespawnMessage()
        {
            DisableRespawnMessageRoutine();
            ShowRespawnText(false);
        }

        /// <summary>
        /// Any running prompt is stopped first so only one ShowRespawn runs at a time; a second
        /// kill restarts the wait from zero.
        /// </summary>
        private void OnLocalPlayerKilled(LocalPlayerKilledInfo info)
        {
            if (IsBlockedByGameState())
            {
                return;
            }

            DisableRespawnMessageRoutine();
            
            if (_coroutineService != null)
            {
                _killedRoutine = _coroutineService.SYBEVANStartCoroutine(ShowRespawn());
            }
        }

        /// <summary>
        /// A tap counts only after the wait phase and only while the coroutine is running, so a tap
        /// with no prompt active leaves _tapped false.
        /// </summary>
        private void OnTap(InputEventData _)
        {
            if (_canTap)
            {
                _tapped = _killedRoutine != null && _killedRoutine.IsRunning;
            }
        }

        private void OnGameplayUIStateChanged(GameplayUIState state)
        {
            // Stored before either check so IsBlockedByGameState sees the new value.
            _gameState = state;
            // Entering Ghosted hides the prompt only once the wait has completed; during the wait
            // phase Ghosted does not interrupt the coroutine.
            if (_timer >= _gameSettings.GameplayUISettings.TapToRespawnDuration && _killedRoutine != null && state == GameplayUIState.Ghosted)
            {
                DisableInGameRespawnMessage();
            }

            if (IsBlockedByGameState())
            {
                DisableInGameRespawnMessage();
            }
        }
    }
}
