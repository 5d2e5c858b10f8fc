/*
 * Each tick, for the local pawn's current weapon when its ShootCharge is positive, turns how long
 * fire has been held into a 0–1 charge fraction and broadcasts it, with the weapon's primary flag,
 * on WeaponChargeChangedSignal. The pawn is tracked through the created and destroyed signals,
 * which also hook its weapon-switch event; switches are forwarded as a selection signal.
 * Initialize must run before Tick or any pawn signal, because it caches the signals those paths
 * fire.
 */
using System;
using NorviRio.Core;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core;
using Source.Game.InputDevices;
using Source.Game.Objects.Pawns.Client;
using UnityEngine;

namespace Source.Game.UI.Gameplay.HUD
{
	public sealed class WeaponChargeController : IInitialize, ITickable, IDisposable, IBaseTicker
	{
		[Inject]
		public InputStateContainer InputStateContainer { get; set; }

		[Inject]
		public InputDeviceSignals InputSignals { get; set; }

		[Inject]
		public Source.Core.ArmajetClientService.LocalPawnCreatedSignal LocalPawnCreatedSignal { get; set; }

		[Inject]
		public Source.Core.ArmajetClientService.LocalPawnDestroyedSignal LocalPawnDestroyedSignal { get; set; }

		private PawnFacade _localPlayer;

		private float _fireStartTime;

		/// <summary>
		/// Input state from the previous tick, compared with the current one to detect the moment
		/// fire is pressed or released.
		/// </summary>
		private PlayerInputState _prevState;

		private WeaponChargeChangedSignal _weaponChargeChangedSignal;

		private WeaponCooldownChangedSignal _weaponCooldownChangedSignal;

		private SetWeaponSelectionSignal _setWeaponSelectionSignal;

		public void Initialize()
		{
			_weaponChargeChangedSignal = InputSignals.WeaponChargeChangedSignal;
			_weaponCooldownChangedSignal = InputSignals.WeaponCooldownChangedSignal;
			_setWeaponSelectionSignal = InputSignals.SetWeaponSelectionSignal;
			LocalPawnCreatedSignal.Register(OnLocalPawnCreated);
			LocalPawnDestroyedSignal.Register(OnLocalPawnDestroyed);
		}

		public void Dispose()
		{
			// The pawn may still exist at dispose time, so its weapon-switch handler is removed
			// here too.
			if (_localPlayer != null)
			{
				_localPlayer.PawnWeaponSwitched -= OnLocalPlayerWeaponSwitched;
			}
			LocalPawnCreatedSignal?.UnRegister(OnLocalPawnCreated);
			LocalPawnDestroyedSignal?.UnRegister(OnLocalPawnDestroyed);
		}

		public void Tick()
		{
			if (_localPlayer != null)
			{
				float? num = _localPlayer.CurrentWeapon?.ShootCharge;
				// Only weapons with a positive ShootCharge are tracked; for any other weapon
				// nothing is sent.
				if (num.HasValue && num > 0f)
				{
					if (_localPlayer.CurrentWeaponContext.AmmoRemaining > 0)
					{
						if (InputStateContainer.State.Fire)
						{
							if (!_prevState.Fire)
							{
								_fireStartTime = Time.time;
							}
							// For example, with ShootCharge 2 and fire held for 1 s the charge is
							// 0.5; held for 3 s it is clamped to 1.
							float t = Mathf.Min((Time.time - _fireStartTime) / _localPlayer.CurrentWeapon.ShootCharge, 1f);
							_weaponChargeChangedSignal.Fire(_localPlayer.CurrentWeapon.WeaponType.IsPrimary, t);
						}
						else if (_prevState.Fire)
						{
							// On release, 0 is sent once for the weapon's slot.
							_fireStartTime = 0f;
							_weaponChargeChangedSignal.Fire(_localPlayer.CurrentWeapon.WeaponType.IsPrimary, 0f);
						}
					}
					else
					{
						// With no ammo, the start time keeps moving to now and 0 is sent every
						// tick, so if fire is still held when ammo returns, charging counts from
						// that moment.
						_fireStartTime = Time.time;
						_weaponChargeChangedSignal.Fire(_localPlayer.CurrentWeapon.WeaponType.IsPrimary, 0f);
					}
				}
			}
			// Updated on every tick, even when there is no pawn.
			_prevState = InputStateContainer.State;
		}

		private void OnLocalPawnCreated(PawnFacade localPlayer)
		{
			_localPlayer = localPlayer;
			if (_localPlayer != null)
			{
				_localPlayer.PawnWeaponSwitched += OnLocalPlayerWeaponSwitched;
			}
			// A new pawn causes a cooldown value of 1 to be sent for both bool values.
			_weaponCooldownChangedSignal.Fire(true, 1f);
			_weaponCooldownChangedSignal.Fire(false, 1f);
		}

		private void OnLocalPawnDestroyed()
		{
			if (_localPlayer != null)
			{
				_localPlayer.PawnWeaponSwitched -= OnLocalPlayerWeaponSwitched;
			}
			_localPlayer = null;
		}

		private void OnLocalPlayerWeaponSwitched(bool primary, int weaponID)
		{
			_setWeaponSelectionSignal.Fire(primary);
		}
	}
}
