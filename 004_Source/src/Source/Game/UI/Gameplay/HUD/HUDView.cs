/*
 * Controls HUD visibility and the charge gauges for dodge, primary and secondary weapons.
 * Visibility comes from three flags (gameplay state is Spawned, the show-HUD signal, the in-game
 * menu being closed), each set by its own signal handler and combined in RefreshDisplay. The dodge
 * gauge is refilled by a coroutine started when the local pawn dodges. Weapon gauges are fed by
 * two signals: one only raises a gauge until it is full, the other sets it directly. Initialize
 * registers every handler after injection and OnDestroy removes them.
 */
using System.Collections;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Game.InputDevices;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay.Awards;
using Source.Game.UI.InGameMenu;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class HUDView : SYBEVAN.SYBEVANBehaviour, IInitialize
    {
        /// <summary>
        /// Setter-only injection stores the signal in a field so Initialize can check it for null
        /// and OnDestroy can clear it after unregistering.
        /// </summary>
        [Inject]
        GameplayUIStateChangeSignal StateChangeSignal
        {
            set => _stateChangeSignal = value;
        }

        [Inject]
        ShowHUDSignal ShowHUDSignal
        {
            set => _showHUDSignal = value;
        }

        [Inject]
        FTUEService FTUEService { get; set; }

        [Inject]
        InGameMenuToggledSignal InGameMenuToggledSignal { get; set; }

        [Inject]
        ICoroutine CoroutineService { get; set; }

        [Inject]
        InputDeviceSignals InputSignals { get; set; }

        [Inject] UpdateWeaponFillSignal UpdateWeaponFillSignal { get; set; }
        [Inject] WeaponCooldownChangedSignal WeaponCooldownChangedSignal { get; set; }
        [Inject] IAudioService AudioService { get; set; }

        GameplayUIStateChangeSignal _stateChangeSignal;
        ShowHUDSignal _showHUDSignal;

        /// <summary>
        /// _showHUD starts true in Initialize, while _hudActive stays false until a Spawned state
        /// arrives, so the HUD is hidden until the first spawn.
        /// </summary>
        bool _showHUD;
        bool _inGameMenuShown;
        bool _hudActive;
        /// <summary>
        /// Kept so a new dodge or a respawn can stop a recharge that is still running before the
        /// gauge is reset.
        /// </summary>
        SYBEVANCoroutine _dodgeCoroutine;

        [SerializeField]
        CanvasGroup _weaponButtonsRootCanvas;

        [SerializeField]
        CanvasGroup _perkButtonCanvas;

        [SerializeField]
        ChargeIndicator _dodgeCharge;

        [SerializeField]
        AudioEvent _dodgeReadySfx;

        /// <summary>
        /// Replaced in Initialize by the CanvasGroup on _dodgeCharge whenever _dodgeCharge is
        /// assigned.
        /// </summary>
        [SerializeField]
        CanvasGroup _dodgeCanvas;

        [SerializeField]
        ChargeIndicator _primaryCharge;

        [SerializeField]
        ChargeIndicator _secondaryCharge;

        [SerializeField]
        KillStreakView _killStreakView;

        /// <summary>
        /// Set from LocalPlayerCreatedSignal; OnDestroy uses it to detach the spawn and dodge
        /// handlers.
        /// </summary>
        PawnFacade _localPlayer;
        /// <summary>
        /// Cached so OnDestroy unregisters from the same signal instance that Initialize registered
        /// with.
        /// </summary>
        LocalPawnCreatedSignal _localPlayerCreatedSignal;

        public void Initialize()
        {
            _showHUD = true;

            if (_stateChangeSignal != null)
                _stateChangeSignal.Register(OnStateChangeSignal);
            else
                _logger.LogError("failed to inject StateChangeSignal!");

            if (_showHUDSignal != null)
            {
                _showHUDSignal.Event += OnShowHUD;
            }
            else
            {
                _logger.LogError("Show HUD signal not injected!");
            }

            if (_dodgeCharge != null) _dodgeCanvas = _dodgeCharge.GetComponent<CanvasGroup>();

            InGameMenuToggledSignal.Register(OnInGameMenuToggled);

            _localPlayerCreatedSignal = InputSignals.LocalPlayerCreatedSignal;
            if (_localPlayerCreatedSignal != null) _localPlayerCreatedSignal.Register(OnLocalPlayerCreated);

            WeaponCooldownChangedSignal.Register(OnWeaponCooldownChanged);
            UpdateWeaponFillSignal.Register(OnUpdateWeaponFillSignal);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_stateChangeSignal != null)
                _stateChangeSignal.UnRegister(OnStateChangeSignal);

            if (_showHUDSignal != null)
                _showHUDSignal.Event -= OnShowHUD;

            if (InGameMenuToggledSignal != null) InGameMenuToggledSignal.UnRegister(OnInGameMenuToggled);

            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned -= OnLocalPawnSpawned;
                _localPlayer.PawnDodged -= OnLocalPawnDodged;
            }

            if (_localPlayerCreatedSignal != null)
                _localPlayerCreatedSignal.UnRegister(OnLocalPlayerCreated);

            WeaponCooldownChangedSignal.UnRegister(OnWeaponCooldownChanged);
            UpdateWeaponFillSignal.UnRegister(OnUpdateWeaponFillSignal);

            _stateChangeSignal = null;
            _showHUDSignal = null;
        }

        void Display(bool show)
        {
            // While the first-time tutorial is active, visibility requests are ignored and the
            // canvases keep their current state.
            if (FTUEService.IsActive) return;

            // Alpha, interactable and blocksRaycasts change together so a hidden group can neither
            // be seen nor catch clicks or touches.
            var alpha = show ? 1 : 0;
            if (_weaponButtonsRootCanvas != null)
            {
                _weaponButtonsRootCanvas.interactable = show;
                _weaponButtonsRootCanvas.alpha = alpha;
                _weaponButtonsRootCanvas.blocksRaycasts = show;
            }

            if (_perkButtonCanvas != null)
            {
                _perkButtonCanvas.interactable = show;
                _perkButtonCanvas.alpha = alpha;
                _perkButtonCanvas.blocksRaycasts = show;
            }

            if (_dodgeCanvas != null)
            {
                _dodgeCanvas.alpha = alpha;
                _dodgeCanvas.interactable = show;
                _dodgeCanvas.blocksRaycasts = show;
            }

            if (_killStreakView != null) _killStreakView.SetVisible(show);
        }

        void RefreshDisplay()
        {
            // The HUD shows only when all three conditions hold; for example, opening the menu
            // while spawned hides it, and closing the menu shows it again without any other
            // signal.
            Display(_hudActive && _showHUD && !_inGameMenuShown);
        }

        /// <summary>
        /// Ramps the dodge gauge from 0 to 1 over the pawn's DodgeRechargeTime, one step per frame;
        /// with a 2-second recharge, fill is about 0.25 after 0.5 seconds. The gauge stays disabled
        /// until the loop ends, then it is set full, enabled, and the ready sound plays. A recharge
        /// time of zero or less skips the loop and completes at once.
        /// </summary>
        IEnumerator ChargeDodgeIndicator()
        {
            if (_localPlayer == null)
            {
                _logger.LogError("Cannot process dodge, local player is null.");
                yield break;
            }

            float elapsed = 0f;
            float totalTime = _localPlayer.DodgeRechargeTime;

            _dodgeCharge.SetFillAmount(0f);
            _dodgeCharge.SetEnabled(false);
            while (elapsed < totalTime)
            {
                _dodgeCharge.SetFillAmount(elapsed / totalTime);
                elapsed += Time.deltaTime;
                yield return null;
            }

            _dodgeCharge.SetFillAmount(1f);
            _dodgeCharge.SetEnabled(true);
            AudioService.Play(_dodgeReadySfx);
        }

        void OnLocalPlayerCreated(PawnFacade localPlayer)
        {
            _localPlayer = localPlayer;
            if (_localPlayer != null)
            {
                // Subscribes to the pawn's spawn and dodge events so the gauges react to this
                // pawn's lifecycle.
                _localPlayer.PawnSpawned += OnLocalPawnSpawned;
                _localPlayer.PawnDodged += OnLocalPawnDodged;
            }
        }

        void OnLocalPawnSpawned(bool isGhosted)
        {
            // A spawn cancels any running recharge and resets the dodge and both weapon gauges to
            // full and enabled.
            if (_dodgeCoroutine != null && _dodgeCoroutine.IsRunning) _dodgeCoroutine.Stop();
            _dodgeCharge.SetFillAmount(1f);
            _dodgeCharge.SetEnabled(true);

            _primaryCharge.SetFillAmount(1);
            _primaryCharge.SetEnabled(true);
            _secondaryCharge.SetFillAmount(1);
            _secondaryCharge.SetEnabled(true);
        }

        void OnLocalPawnDodged()
        {
            // Stopping the old coroutine first keeps two recharges from writing to the same gauge;
            // the new one restarts from empty.
            if (_dodgeCoroutine != null && _dodgeCoroutine.IsRunning) _dodgeCoroutine.Stop();
            _dodgeCoroutine = CoroutineService.SYBEVANStartCoroutine(ChargeDodgeIndicator());
        }

        void OnStateChangeSignal(GameplayUIState state)
        {
            // Any state other than Spawned hides the HUD through RefreshDisplay.
            _hudActive = state == GameplayUIState.Spawned;
            RefreshDisplay();
        }

        void OnShowHUD(bool showHUD)
        {
            _showHUD = showHUD;
            RefreshDisplay();
        }

        void OnInGameMenuToggled(bool isShown)
        {
            _inGameMenuShown = isShown;
            RefreshDisplay();
        }

        public void Swap()
        {
        }

        public void UpdateHudFillGauge(bool primary, float fill)
        {
            // The boolean selects the gauge: true means primary, false secondary.
            var weapon = primary ? _primaryCharge : _secondaryCharge;

            // HACK: Ignore updates after FullyCharged
            if (!weapon.IsFull()) weapon.SetFillAmount(fill);
            // Reaching a fill of 1 or more re-enables the gauge even when the fill update above
            // was skipped.
            if (fill >= 1) weapon.SetEnabled(true);
        }

        void OnWeaponCooldownChanged(bool primary, float fill)
        {
            UpdateHudFillGauge(primary, fill);
        }

        /// <summary>
        /// Sets the fill with no full-gauge check, so this is the path that lowers a full gauge. A
        /// fill of 0 or less also disables it; after that, cooldown updates raise it again and
        /// re-enable it at 1.
        /// </summary>
        void OnUpdateWeaponFillSignal(bool primary, float fill)
        {
            if (primary)
            {
                _primaryCharge.SetFillAmount(fill);
                if (fill <= 0) _primaryCharge.SetEnabled(false);
            }
            else
            {
                _secondaryCharge.SetFillAmount(fill);
                if (fill <= 0) _secondaryCharge.SetEnabled(false);
            }
        }
    }
}
