/*
 * Shows a death skull on the first health display when the local player's health signal reads
 * zero. Any non-zero reading, a respawn, spectating, or a switch to the Starting or GameOver state
 * hides the displays. Initialize must run first: it subscribes the handlers, which Dispose later
 * removes, and caches the game state that gates health updates. Each health reading also goes to
 * the audio service as health divided by 100, and that value is reset to 1 when a match starts or
 * ends or the view is disposed. The skull runs as a coroutine whose handle and _presentingDeath
 * flag stop two skulls from overlapping.
 */
using System;
using System.Collections;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay;
using Source.Game.UI.PlayerHealth;
using UnityEngine;

namespace Assets.Source.Game.UI.Overlay
{
    public sealed class HealthHudView : SYBEVAN.SYBEVANBehaviour, SYBEVAN.DependencyInjection.IInitialize, IDisposable
    {
        /// <summary>
        /// Only element 0 shows the death skull; every assigned element is hidden by
        /// HideAllDisplays and reset by Reset.
        /// </summary>
        [SerializeField] private PlayerHealthDisplay[] _healthDisplays;
        
        [SYBEVAN.DependencyInjection.Inject] private SYBEVAN.DependencyInjection.ICoroutine CoroutineService { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private PlayerHealthChangedSignal HealthChangedSignal { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private LocalPawnCreatedSignal LocalPlayerCreated { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private GameStateChangedSignal GameStateChangedSignal { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private GameplayUIStateChangeSignal GameplayUIStateChangeSignal { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private IAudioService AudioService { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private IArmajetClientService ArmajetClientService { get; set; }

        /// <summary>
        /// Last known game state, seeded in Initialize and updated by OnGameStateChanged; health
        /// readings that arrive while it is Starting or GameOver are ignored.
        /// </summary>
        private NorviRio.Core.GameState _state;

        private const int Center = 0;
        private const float DeathSkullDuration = 2f;

        private int _currentTier;
        /// <summary>
        /// True while PresentDeathSkullRoutine is counting down, so further zero readings don't
        /// restart the skull.
        /// </summary>
        private bool _presentingDeath;
        private PawnFacade _localPlayer;
        /// <summary>
        /// Handle of the latest skull coroutine, kept so Reset, Dispose or a new zero reading can
        /// stop it.
        /// </summary>
        private SYBEVAN.SYBEVANCoroutine _currentRoutine;

        public void Initialize()
        {
            // A missing or empty array is only logged, and the later loops guard against it, so
            // the view keeps running with no displays; the logged count is -1 when the array is
            // null.
            if (_healthDisplays == null || _healthDisplays.Length < 1)
            {
                LogError("Not enough player heath displays set in inspector! Count: {0}", _healthDisplays?.Length ?? -1);
            }
            
            HealthChangedSignal.Register(OnUpdateHealthHUDSignal);
            LocalPlayerCreated.Event += OnLocalPlayerCreated;
            GameStateChangedSignal.Event += OnGameStateChanged;
            GameplayUIStateChangeSignal.Register(OnGameplayUIStateChanged);

            // If no game instance or mode exists yet, _state keeps its default until the first
            // state change arrives.
            var gameMode = ArmajetClientService.GameInstance?.GameMode;

            if (gameMode != null)
            {
                _state = gameMode.State;
            }
        }

        public void Dispose()
        {
            // A running skull countdown is stopped before the references it uses are cleared
            // below.
            if (_currentRoutine != null && _currentRoutine.IsRunning)
            {
                _currentRoutine.Stop();
            }

            LocalPlayerCreated.Event -= OnLocalPlayerCreated;

            HealthChangedSignal.UnRegister(OnUpdateHealthHUDSignal);

            // The pawn subscription exists only if OnLocalPlayerCreated ran, so it is removed only
            // when a pawn was recorded.
            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned -= OnLocalPlayerSpawned;
            }

            GameStateChangedSignal.Event -= OnGameStateChanged;

            GameplayUIStateChangeSignal?.UnRegister(OnGameplayUIStateChanged);

            // Passing 1, the same ratio a health of 100 gives, leaves the filter at its
            // full-health setting once the view is gone.
            AudioService.SetLowHealthFilter(1);

            CoroutineService = null;
            HealthChangedSignal = null;
            LocalPlayerCreated = null;
            GameStateChangedSignal = null;
            GameplayUIStateChangeSignal = null;
            AudioService = null;

            _currentRoutine = null;
            _healthDisplays = null;
            _localPlayer = null;
        }

        /// <summary>
        /// Hides every assigned display and skips empty slots; tween is passed through to each
        /// display's Hide.
        /// </summary>
        public void HideAllDisplays(bool tween)
        {
            if (_healthDisplays != null && _healthDisplays.Length > 0)
            {
                for (int i = 0; i < _healthDisplays.Length; i++)
                {
                    PlayerHealthDisplay display = _healthDisplays[i];

                    if (display != null)
                    {
                        display.Hide(tween);
                    }
                }
            }
        }

        public void Reset()
        {
            // If the death routine is stopped here, _presentingDeath is cleared so that later
            // markers are not blocked.
            if (_currentRoutine != null)
            {
                _currentRoutine.Stop();
                _presentingDeath = false;
            }

            // Only empty slots are skipped; each assigned display resets itself.
            if (_healthDisplays != null && _healthDisplays.Length > 0)
            {
                for (int i = 0; i < _healthDisplays.Length; i++)
                {
                    if (!ReferenceEquals(_healthDisplays[i], null))
                    {
                        _healthDisplays[i].Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Shows display 0 with a tween, yields one frame at a time until more than
        /// DeathSkullDuration seconds of frame time have passed, then hides it with a tween. At 60
        /// fps that is about 121 frames, because the loop keeps going while the timer is still at
        /// or under 2. If display 0 is missing, the routine ends at once and never sets
        /// _presentingDeath.
        /// </summary>
        private IEnumerator PresentDeathSkullRoutine()
        {
            if (_healthDisplays != null && _healthDisplays.Length > 0 && !ReferenceEquals(_healthDisplays[0], null))
            {
                _presentingDeath = true;

                PlayerHealthDisplay display = _healthDisplays[0];
                display.Show(true);

                float timer = 0f;

                while (timer <= DeathSkullDuration)
                {
                    timer += Time.deltaTime;

                    yield return null;
                }

                if (display != null)
                {
                    display.Hide(true);
                }

                _presentingDeath = false;
            }
        }

        /// <summary>
        /// Readings in Starting or GameOver are dropped entirely, including the audio update, so
        /// the filter value set in OnGameStateChanged isn't overwritten.
        /// </summary>
        private void OnUpdateHealthHUDSignal(int health)
        {
            if (_state == NorviRio.Core.GameState.Starting || _state == NorviRio.Core.GameState.GameOver)
            {
                return;
            }

            if (health == 0)
            {
                // A zero reading restarts no timer while a marker is already showing; the running
                // routine is left to finish.
                if (!_presentingDeath && _currentRoutine != null && _currentRoutine.IsRunning)
                {
                    _currentRoutine.Stop();
                }

                if (!_presentingDeath)
                {
                    // The handle is kept so a later zero reading, Reset or Dispose can stop this
                    // routine.
                    _currentRoutine = CoroutineService.SYBEVANStartCoroutine(PresentDeathSkullRoutine());
                }
            }
            else
            {
                // A non-zero reading hides the skull at once without a tween, but the countdown
                // keeps running and still clears _presentingDeath when it ends.
                HideAllDisplays(false);
            }
            // Health is divided by 100, so 100 gives 1 and 25 gives 0.25; values above 100 give
            // ratios above 1.
            float ratio = health / 100f;
            AudioService.SetLowHealthFilter(ratio);
        }

        private void OnLocalPlayerCreated(PawnFacade localPlayer)
        {
            _localPlayer = localPlayer;

            // Dispose unhooks this handler through the stored _localPlayer.
            _localPlayer.PawnSpawned += OnLocalPlayerSpawned;
        }

        private void OnLocalPlayerSpawned(bool isGhosted)
        {
            HideAllDisplays(false); //This is needed or the skulls will stay up after respawning or dying
        }

        //Various places are setting the health too many times in a single frame, so manageing the state this way gets around that
        private void OnGameStateChanged(NorviRio.Core.GameState state)
        {
            _state = state;

            // At match start and end the displays hide at once and the filter goes back to 1, the
            // full-health ratio; health readings in these states are then ignored.
            if (state == NorviRio.Core.GameState.Starting || state == NorviRio.Core.GameState.GameOver)
            {
                HideAllDisplays(false); //This is needed or the skulls will stay up after respawning or dying
                AudioService.SetLowHealthFilter(1);
            }
        }

        private void OnGameplayUIStateChanged(GameplayUIState uiState)
        {
            if (uiState == GameplayUIState.Spectating)
            {
                HideAllDisplays(false); //This is needed or the skulls will stay up after respawning or dying
            }
        }
    }
}
