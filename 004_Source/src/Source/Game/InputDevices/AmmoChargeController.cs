/*
 * Turns the local pawn's ammo changes into HUD weapon fill updates and, when a weapon empties,
 * runs a per-frame cooldown progress from 0 to 1. The local pawn creation and destruction signals
 * attach and detach the ammo handler. Initialize must run first to register them and cache the two
 * outgoing signals from InputDeviceSignals. Each weapon slot has its own coroutine handle, so
 * primary and secondary cooldowns run independently. Progress pauses while the FTUE service
 * freezes ammo regen.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using System;
using System.Collections;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Core.WebServices.Data;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay.HUD;
using UnityEngine;
using Weapon = Source.Core.WebServices.Data.Weapon;

namespace Source.Game.InputDevices
{
    public sealed class AmmoChargeController : IInitialize, IDisposable
    {
        /// <summary>
        /// Pawn whose ammo events are handled; set on creation and cleared on destruction. The
        /// cooldown coroutine reads its weapons and multipliers every frame.
        /// </summary>
        private PawnFacade _localPlayer;

        /// <summary>
        /// Handles to the running cooldowns, one per slot, kept so a repeated empty event or pawn
        /// destruction can stop them.
        /// </summary>
        private SYBEVANCoroutine _primaryCooldownCoroutine;
        private SYBEVANCoroutine _secondaryCooldownCoroutine;

        private UpdateWeaponFillSignal _updateWeaponFillSignal;
        private WeaponCooldownChangedSignal _weaponCooldownChangedSignal;

        #region Properties

        [Inject]
        public LocalPawnCreatedSignal LocalPawnCreatedSignal { get; set; }

        [Inject]
        public LocalPawnDestroyedSignal LocalPawnDestroyedSignal { get; set; }

        [Inject]
        public InputDeviceSignals InputSignals { get; set; }

        [Inject]
        public ICoroutine CoroutineService { get; set; }

        [Inject]
        public FTUEService FtueService { get; set; }
        #endregion

        #region Interface Implementation
        /// <summary>
        /// Must run before any ammo event arrives, since OnLocalPlayerAmmoChanged fires the cached
        /// fill signal without a null check.
        /// </summary>
        public void Initialize()
        {
            LocalPawnCreatedSignal.Register(OnLocalPawnCreated);
            LocalPawnDestroyedSignal.Register(OnLocalPawnDestroyed);

            _updateWeaponFillSignal = InputSignals.UpdateWeaponFillSignal;
            _weaponCooldownChangedSignal = InputSignals.WeaponCooldownChangedSignal;
        }

        public void Dispose()
        {
            LocalPawnCreatedSignal?.UnRegister(OnLocalPawnCreated);
            LocalPawnDestroyedSignal?.UnRegister(OnLocalPawnDestroyed);
            if (_localPlayer != null) _localPlayer.PawnAmmoChanged -= OnLocalPlayerAmmoChanged;
            StopCoroutines();
        }
        #endregion

        private void StopCoroutines()
        {
            if(_primaryCooldownCoroutine != null && _primaryCooldownCoroutine.IsRunning)
            {
                _primaryCooldownCoroutine.Stop();
            }
            
            if (_secondaryCooldownCoroutine != null && _secondaryCooldownCoroutine.IsRunning)
            {
                _secondaryCooldownCoroutine.Stop();
            }
        }

        private void OnLocalPawnCreated(PawnFacade localPlayer)
        {
            _localPlayer = localPlayer;

            if (_localPlayer != null)
            {
                _localPlayer.PawnAmmoChanged += OnLocalPlayerAmmoChanged;
            }
        }

        private void OnLocalPawnDestroyed()
        {
            // Stopped before _localPlayer is cleared because each cooldown step reads the pawn's
            // weapons and multipliers.
            StopCoroutines();

            if (_localPlayer != null)
            {
                _localPlayer.PawnAmmoChanged -= OnLocalPlayerAmmoChanged;
            }
            _localPlayer = null;
        }

        private void OnLocalPlayerAmmoChanged(bool primary, float percentage)
        {
            // Exact comparison: only a fully emptied weapon starts a cooldown, while any fraction
            // above 0 just updates the fill.
            var allAmmoUsedUp = percentage == 0;
            _updateWeaponFillSignal.Fire(primary, percentage);

            //must be more explicit here as we need to pass through the weapon and weaponContext from the local player
            //this is needed for the perk kabar
            if (allAmmoUsedUp)
            {
                if (primary)
                {
                    // A cooldown still running for this slot is stopped first, so a second empty
                    // event restarts progress at 0 instead of running two coroutines.
                    if (_primaryCooldownCoroutine != null && _primaryCooldownCoroutine.IsRunning)
                    {
                        _primaryCooldownCoroutine.Stop();
                    }
                    _primaryCooldownCoroutine =
                        CoroutineService.SYBEVANStartCoroutine(UpdateWeaponCooldown(true));
                }
                else
                {
                    if (_secondaryCooldownCoroutine != null && _secondaryCooldownCoroutine.IsRunning)
                    {
                        _secondaryCooldownCoroutine.Stop();
                    }
                    _secondaryCooldownCoroutine =
                        CoroutineService.SYBEVANStartCoroutine(UpdateWeaponCooldown(false));
                }
            }
        }

        private IEnumerator UpdateWeaponCooldown(bool primary)
        {
            // The weapon comes from the primary flag, but the context is picked by that weapon's
            // type. Both are captured once for the whole cooldown.
            Weapon weapon = primary ? _localPlayer.PrimaryWeapon : _localPlayer.SecondaryWeapon;
            var weaponContext = weapon.WeaponType.IsPrimary
                ? _localPlayer.PrimaryWeaponContext
                : _localPlayer.SecondaryWeaponContext;
            float elapsedTime = 0f;

            while (elapsedTime < 1f)
            {
                _weaponCooldownChangedSignal?.Fire(primary, elapsedTime);
                // The do-while always waits at least one frame, then keeps waiting while FTUE
                // freezes ammo regen, so progress holds still during the freeze.
                do
                {
                    yield return null;
                }
                while (FtueService?.IsFreezingAmmoRegen == true);
                // Duration is re-read each frame, so multiplier changes apply mid-cooldown. For
                // example, a 2 s duration at 60 fps adds about 0.0083 per frame and reaches 1
                // after roughly 120 frames.
                elapsedTime += Time.deltaTime / GetCooldownDuration(weapon, weaponContext);
            }

            // Sent after the loop because the last increment can overshoot 1, so listeners end on
            // exactly 1.
            _weaponCooldownChangedSignal?.Fire(primary, 1f);
        }

        /// <summary>
        /// Primary one-shot weapons use ShootInterval, and other primaries use the time to drain
        /// the whole magazine. For example, Ammo 5 × ShootCooldown 0.4 with both multipliers at 1
        /// gives 2 s. Non-primary weapon types use ShootCooldown with the secondary multipliers.
        /// </summary>
        private float GetCooldownDuration(Weapon weapon, NorviRio.Core.WeaponContext weaponContext)
        {
            if (weapon.WeaponType.IsPrimary && weaponContext.IsOneShot)
            {
                return weapon.ShootInterval * _localPlayer.PrimaryWeaponMultiplier * _localPlayer.PrimaryWeaponRegenMultiplier;
            }
            else if (weapon.WeaponType.IsPrimary && !weaponContext.IsOneShot )
            {
                return weapon.Ammo * weapon.ShootCooldown * _localPlayer.PrimaryWeaponMultiplier * _localPlayer.PrimaryWeaponRegenMultiplier;
            }

            return weapon.ShootCooldown * _localPlayer.SecondaryWeaponMultiplier * _localPlayer.SecondaryWeaponRegenMultiplier;
        }
    }
}
