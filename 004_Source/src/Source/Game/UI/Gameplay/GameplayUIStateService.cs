/*
 * Tracks which gameplay UI state is current and broadcasts each change through
 * GameplayUIStateChangeSignal. Game state, pawn, join, spectate and loadout signals all funnel
 * into ChangeUIState, which applies the guards in order: FTUE blocks going from Spawned back to
 * SelectLoadout, and once RoundOver is reached no request replaces it. Outside FTUE, the first
 * request is swapped for Intro and deferred. Tick does the timed work: in RoundOver it counts
 * unscaled time and then loads a menu scene, and in Intro it applies the deferred state once the
 * mode intro view stops playing. LateInitialize sets the starting state after Initialize has
 * registered the handlers.
 */
using System;
using NorviRio.Server;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Game.Objects.GameMode;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay.CountdownTimers;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Gameplay.Spawning;
using Source.Game.UI.Menus;
using UnityEngine;
using NorviRio.Core;
using Source.Core.FTUE;
using Source.Game.Data;

namespace Source.Game.UI.Gameplay
{
    public sealed class GameplayUIStateService : IInitialize, ILateInitialize, ITickable, IDisposable
    {
        /// <summary>
        /// Seconds of unscaled time spent on the round-over UI before a menu scene is loaded. FTUE
        /// uses the shorter FtueRoundOverDuration instead.
        /// </summary>
        private const float TimeTilLobby = 7f;
        private const float FtueRoundOverDuration = 2.2f;
        /// <summary>
        /// Makes the mode intro play at most once per service instance, on the first state request
        /// made outside FTUE.
        /// </summary>
        private bool _hasPlayedIntro;
        /// <summary>
        /// Shared by the RoundOver and Intro branches of Tick; reset when GameOver arrives and when
        /// the intro starts.
        /// </summary>
        private float _timer;
        private PawnFacade _localPlayer;
        private GameplayUIState _state;
        private GameplayUIState _introDeferredState;
        private PerkVisualData _perkVisual;

        public GameplayUIStateService()
        {

        }

        #region Properties

        [Inject]
        private ISBMLog Logger { get; set; }

        [Inject]
        private IArmajetClientService ArmajetClientService { get; set; }

        [Inject]
        private GameplayUIStateChangeSignal StateChangedSignal { get; set; }

        [Inject]
        private LocalPawnCreatedSignal LocalPlayerCreatedSignal { get; set; }

        [Inject]
        private GameStateChangedSignal GameStateChangedSignal { get; set; }

        [Inject]
        private JoinRequestDeniedSignal JoinGameDeniedSignal { get; set; }

        [Inject]
        private SpectateRequestGrantedSignal SpectateRequestGrantedSignal { get; set; }

        [Inject]
        private SpectateRequestDeniedSignal SpectateRequestDeniedSignal { get; set; }

        [Inject]
        private UpdateWeaponImageSignal UpdateWeaponImageSignal { get; set; }

        [Inject]
        private IVisualDataService VisualDataService { get; set; }

        [Inject]
        private LoadoutConfirmedSignal LoadoutConfirmedSignal { get; set; }

        [Inject]
        private SetPerkIconSignal SetPerkIconSignal { get; set; }

        //Need this signal as the perks are not avaialbe at the peak when changing loadout and clicking button.
        [Inject]
        private GameplayShowLoadoutSignal ShowLoadoutSignal { get; set; }

        [Inject]
        private UpdatePerkDataSignal PerkDataSignal { get; set; }

        [Inject]
        private ISceneLoader SceneLoader { get; set; }

        [Inject]
        private ArmajetClientLoadouts ClientLoadouts { get; set; }

        [Inject]
        private BuildSettings BuildSettings { get; set; }

        [Inject]
        private RoundEndStats RoundEndStats { get; set; }

        [Inject]
        private GameModeFacade GameModeFacade { get; set; }

        [Inject]
        private FTUEService FtueService { get; set; }

        [Inject]
        private ModeIntroView ModeIntroView { get; set; }

        [Inject]
        private InGameRespawn InGameRespawn { get; set; }
        #endregion

        #region Interface Implementation
        public void Initialize()
        {
            _state = GameplayUIState.None;

            LocalPlayerCreatedSignal.Register(OnLocalPlayerCreated);
            GameStateChangedSignal.Register(OnGameStateChanged);
            JoinGameDeniedSignal.Register(OnJoinGameDenied);
            SpectateRequestDeniedSignal.Register(OnSpectateDenied);
            SpectateRequestGrantedSignal.Register(OnSpectateGranted);
            LoadoutConfirmedSignal.Register(OnLoadoutConfirmed);
            ShowLoadoutSignal.Register(OnShowLoadout);

            if (ClientLoadouts != null)
            {
                ClientLoadouts.LocalPlayerLoadoutChanged += OnLoadoutChanged;
            }
        }

        public void LateInitialize()
        {
            // If a local player already exists, the UI opens on loadout selection; otherwise it
            // waits in Pending.
            if (ArmajetClientService != null && ArmajetClientService.GameInstance != null && ArmajetClientService.GameInstance.LocalPlayer != null)
            {
                ChangeUIState(GameplayUIState.SelectLoadout);
            }
            else
            {
                ChangeUIState(GameplayUIState.Pending);
            }

            // Replays the game state already reached before this service started. For example, a
            // match in Progress with no controlled entity still leads to SelectLoadout.
            OnGameStateChanged(GameModeFacade.CurrentState);
        }

        public void Tick()
        {
            if (_state == GameplayUIState.RoundOver)
            {
                // Under FTUE the menu loads once the timer passes 2.2 s; otherwise it waits until
                // the timer reaches 7 s.
                if ((FtueService.IsActive && _timer > FtueRoundOverDuration) || _timer >= TimeTilLobby)
                {
                    ScreenId screenId;

                    bool validRoundResult = RoundEndStats != null && RoundEndStats.RoundResult != RoundResult.Invalid;

                    // FTUE always goes to the rewards screen. Otherwise rewards need a valid round
                    // result, the EndRoundRewards feature flag and a local player, and any missing
                    // condition falls back to the lobby.
                    if (FtueService.IsActive)
                    {
                        screenId = ScreenId.EndRoundRewards;
                    }
                    else if (validRoundResult && BuildSettings != null && BuildSettings.FeatureSettings.EndRoundRewards && ArmajetClientService.GameInstance != null && ArmajetClientService.GameInstance.LocalPlayer != null)
                    {
                        screenId = ScreenId.EndRoundRewards;
                    }
                    else
                    {
                        screenId = ScreenId.Lobby;
                    }

                    // The timer condition stays true on every later tick, so the IsLoading check
                    // keeps the menu scene from being requested again while it loads.
                    if (!SceneLoader.IsLoading) SceneLoader.LoadMenuScene(screenId);
                }

                // Incremented after the check, so the first tick after GameOver sees 0.
                _timer += Time.unscaledDeltaTime;
            }
            // When the intro is playing, _state is Intro and _introDeferredState holds what
            // the state service wanted to transition to. Any state changes during the intro are
            // stored in _introDeferredState by ChangeUIState's Intro guard. Using this fixes the
            // issue where respawning during the intro would have dropped the respawn UI.
            else if (_state == GameplayUIState.Intro)
            {
                if (!ModeIntroView.IsPlaying)
                {
                    // Reset to None so ChangeUIState doesn't treat the transition as a no-op.
                    _state = GameplayUIState.None;
                    ChangeUIState(_introDeferredState);
                    _introDeferredState = GameplayUIState.None;
                }
                _timer += Time.unscaledDeltaTime;
            }
        }

        public void Dispose()
        {
            // Also drops the pawn's spawn and despawn subscriptions added in OnLocalPlayerCreated.
            LocalPlayerCreatedSignal?.UnRegister(OnLocalPlayerCreated);
            GameStateChangedSignal?.UnRegister(OnGameStateChanged);
            JoinGameDeniedSignal?.UnRegister(OnJoinGameDenied);
            SpectateRequestDeniedSignal?.UnRegister(OnSpectateDenied);
            SpectateRequestGrantedSignal?.UnRegister(OnSpectateGranted);
            LoadoutConfirmedSignal?.UnRegister(OnLoadoutConfirmed);
            ShowLoadoutSignal?.UnRegister(OnShowLoadout);

            if (ClientLoadouts != null)
            {
                ClientLoadouts.LocalPlayerLoadoutChanged -= OnLoadoutChanged;
            }

            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned -= OnLocalPlayerSpawned;
                _localPlayer.PawnDespawned -= OnLocalPlayerDespawned;
            }
        }
        #endregion

        /// <summary>
        /// Every state request passes through here. The intro handling must run before the equality
        /// check, because it rewrites the requested state.
        /// </summary>
        private void ChangeUIState(GameplayUIState state)
        {
            if (FtueService.IsActive)
            {
                // During FTUE a spawned player is never sent back to loadout selection, whichever
                // signal asks for it.
                if (_state == GameplayUIState.Spawned && state == GameplayUIState.SelectLoadout)
                {
                    return;
                }
            }

            // Don't override the round-over UI with late-arriving state changes (i.e. the
            // death outcome triggered by a detonator whose timer expires during GameOver).
            if (_state == GameplayUIState.RoundOver)
            {
                return;
            }

            if (!FtueService.IsActive)
            {
                // If the intro is currently playing, stash the requested state and apply it once
                // the intro finishes rather than overwriting _state - overwriting _state would
                // cause the intro to re-trigger when the next ChangeUIState call fires.
                if (_state == GameplayUIState.Intro)
                {
                    _introDeferredState = state;
                    return;
                }

                // The first request outside FTUE is turned into Intro. For example, LateInitialize
                // asking for Pending shows the intro and fires Intro, and Tick applies Pending
                // when the view stops playing.
                if (!_hasPlayedIntro)
                {
                    _timer = 0f;
                    _introDeferredState = state;
                    _hasPlayedIntro = true;
                    state = GameplayUIState.Intro;
                    ModeIntroView.Show();
                }
            }

            // Re-requesting the current state is a no-op and fires nothing.
            if (_state != state)
            {
                _state = state;
                StateChangedSignal.Fire(_state);
            }
        }

        /// <summary>
        /// Spawn and despawn events from this pawn drive the Spawned, Spectating and Dead states.
        /// The perk visual and perk data are broadcast here once per created pawn for the HUD.
        /// </summary>
        private void OnLocalPlayerCreated(PawnFacade PawnFacade)
        {
            _localPlayer = PawnFacade;

            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned += OnLocalPlayerSpawned;
                _localPlayer.PawnDespawned += OnLocalPlayerDespawned;

                _perkVisual = VisualDataService.GetPerk(_localPlayer.Perk.ID);

                SetPerkIconSignal.Fire(_perkVisual);
                PerkDataSignal.Fire(_localPlayer.Perk);
            }
            else
            {
                Logger.LogError("Invalid local player!");
            }
        }

        private void OnLocalPlayerSpawned(bool isGhosted)
        {
            InGameRespawn.DisableInGameRespawnMessage();
            // A ghosted spawn counts as spectating rather than playing.
            ChangeUIState(isGhosted ? GameplayUIState.Spectating : GameplayUIState.Spawned);
        }

        private void OnLocalPlayerDespawned()
        {
            // A despawn while spectating does not switch to the death UI. RoundOver is also
            // checked here, though ChangeUIState would ignore the request anyway.
            if (_state == GameplayUIState.Spectating || _state == GameplayUIState.RoundOver)
                return;

            ChangeUIState(GameplayUIState.Dead);
        }

        private void OnGameStateChanged(GameState gameState)
        {
            if (ArmajetClientService?.GameInstance?.LocalPlayer != null)
            {
                // A local player with no controlled entity while the match is starting or running
                // must pick a loadout. The return skips the GameOver check, which cannot match
                // these states.
                if (ArmajetClientService.GameInstance.LocalPlayer.ControlledEntity == null)
                {
                    if (gameState == GameState.Starting || gameState == GameState.Skirmish || gameState == GameState.Progress)
                    {
                        ChangeUIState(GameplayUIState.SelectLoadout);
                        return;
                    }
                }
            }

            if (gameState == GameState.GameOver)
            {
                // Reset before the change so the round-over countdown in Tick starts from this
                // moment.
                _timer = 0f;
                ChangeUIState(GameplayUIState.RoundOver);
            }
        }

        private void OnJoinGameDenied(JoinGameStatus status)
        {
            // Join and spectate denials both drop the UI back to Pending.
            ChangeUIState(GameplayUIState.Pending);
        }

        private void OnSpectateDenied()
        {
            ChangeUIState(GameplayUIState.Pending);
        }

        private void OnSpectateGranted()
        {
            ChangeUIState(GameplayUIState.Spectating);
        }

        private void OnLoadoutConfirmed(int weaponID, bool isPrimary)
        {
            // The visual data feeds the HUD weapon image for the confirmed slot. A missing entry
            // is logged, except during FTUE with weapon ID 0.
            var weaponData = VisualDataService.GetWeapon(weaponID);
            if (weaponData != null)
            {
                UpdateWeaponImageSignal.Fire(isPrimary, weaponData);
            }
            else if (!(FTUEService.Instance?.IsActive == true && weaponID == 0))
            {
                // We need the weapon visual data to show the correct weapon iamge.
                Logger.LogError($"weaponData could not be found {weaponID}");
            }
        }

        private void OnShowLoadout()
        {
            // Both loadout signals request SelectLoadout. ChangeUIState ignores this after round
            // over, and during FTUE once the player has spawned.
            ChangeUIState(GameplayUIState.SelectLoadout);
        }

        private void OnLoadoutChanged(LoadoutInfo[] loadouts)
        {
            ChangeUIState(GameplayUIState.SelectLoadout);
        }
    }
}
