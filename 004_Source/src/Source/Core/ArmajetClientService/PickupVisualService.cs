/*
 * Shows scheduled pickups on the client. When PickupSpawnScheduledSignal fires, it spawns a pooled
 * ScheduledPickupObject at the pickup location and hands it the two timing values. The prefab for
 * each item type is loaded on first use through IVisualDataService and registered as a depot
 * factory keyed by the type's integer value. Initialize must run after injection to subscribe and
 * create the depot, and Dispose unsubscribes and clears the depot.
 */
using System;
using NorviRio.Core;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Logging;
using Source.Core.ResourceServices;
using Source.Game.Data;
using Source.Game.Objects.Pickups;
using UnityEngine;

namespace Source.Core.ArmajetClientService
{
	public sealed class PickupVisualService : IInitialize, IDisposable
	{
		/// <summary>
		/// Passed to the depot constructor in Initialize.
		/// </summary>
		private const int DefaultPoolSize = 2;

		private PickupSpawnScheduledSignal _pickupSpawnScheduledSignal;
		private IVisualDataService _visualDataService;
		private IMonoDepot<ScheduledPickupObject, ScheduledPickupFactory> _pickupDepot;
		private ISBMLog _logger;

		[Inject]
		public PickupSpawnScheduledSignal PickupSpawnScheduledSignal
		{
			set => _pickupSpawnScheduledSignal = value;
		}

		[Inject]
		public IVisualDataService VisualDataService
		{
			set => _visualDataService = value;
		}

		[Inject]
		public ISBMLog Logger
		{
			set => _logger = value;
		}

		public void Initialize()
		{
			// If the signal is missing, the error is logged and nothing will ever trigger a spawn,
			// but the depot is still created.
			if (_pickupSpawnScheduledSignal != null)
			{
				_pickupSpawnScheduledSignal.Event += OnPickupSpawnScheduled;
			}
			else
			{
				_logger.LogError("Failed to inject PickupSpawnScheduledSignal");
			}

			_pickupDepot = new MonoDepot<ScheduledPickupObject, ScheduledPickupFactory>(DefaultPoolSize);
		}

		public void Dispose()
		{
			if (_pickupSpawnScheduledSignal != null)
			{
				_pickupSpawnScheduledSignal.Event -= OnPickupSpawnScheduled;
			}

			// This guard lets Dispose run even if Initialize never created the depot.
			if (_pickupDepot != null)
			{
				_pickupDepot.Clear();
			}
		}

		private void OnPickupSpawnScheduled(SpawnItemType pickupType, Vector2 pickupLocation, double pickupCountdown, double pickupSpawned)
		{
			// The enum's integer value is the depot key, so every schedule for one item type, such
			// as all Ammo schedules, shares one factory.
			int hash = (int)pickupType;

			if (!_pickupDepot.Contains(hash))
			{
				// On the first schedule for a type, the prefab loads asynchronously; callbacks
				// without fullyLoaded are ignored, so this schedule shows nothing until a fully
				// loaded callback arrives.
				_visualDataService.LoadPickup(pickupType, (loadedAsset, fullyLoaded) =>
				{
					if (fullyLoaded)
					{
						// The factory is registered before Spawn so the key exists, and later
						// schedules of this type take the else branch.
						_pickupDepot.AddFactory(hash, loadedAsset);

						var scheduledPickup = _pickupDepot.Spawn(hash);
						scheduledPickup.Transform.position = pickupLocation;
						// The countdown and spawn values are passed through unchanged, after the
						// position is set.
						scheduledPickup.SetScheduledDespawn(pickupCountdown, pickupSpawned);
					}
				});
			}
			else
			{
				// The type already has a factory, so the object is spawned from the depot at once.
				var scheduledPickup = _pickupDepot.Spawn(hash);
				scheduledPickup.Transform.position = pickupLocation;
				scheduledPickup.SetScheduledDespawn(pickupCountdown, pickupSpawned);
			}
		}

		/// <summary>
		/// The factory type the depot builds for each item type, constructed from the loaded prefab
		/// object and an initial size.
		/// </summary>
		private class ScheduledPickupFactory : MonoFactory<ScheduledPickupObject>
		{
			public ScheduledPickupFactory(ScheduledPickupObject obj, int initialSize)
				: base(obj, initialSize) { }
		}
	}
}
