/*
 * Plays pickup sounds in response to the pickup spawned and despawned signals. The constructor
 * subscribes to both signals, and when either is missing it logs an error instead of throwing.
 * Dispose removes both subscriptions. Each handler looks up the pickup's visual data by its spawn
 * item type and plays one of its audio events at the pickup's position.
 */
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Data;
using System;
using NorviRio.Core;
using SYBEVAN.Logging;
using UnityEngine;

namespace Source.Game.Gameplay
{
    /// <summary>
    /// The gameplay service handling pickups
    /// </summary>
    public sealed class PickupService : IDisposable
    {
        private ISBMLog _logger;
        private PickupSpawnedSignal _pickupSpawnedSignal;
        private PickupDespawnedSignal _pickupDespawnedSignal;

        private IAudioService _audioService;

        private IVisualDataService _visualDataService;

        public PickupService(ISBMLog logger, PickupDespawnedSignal pickupDespawnedSignal,
            PickupSpawnedSignal pickupSpawnedSignal, IAudioService audioService, IVisualDataService visualDataService)
        {
            _logger = logger;
            _pickupDespawnedSignal = pickupDespawnedSignal;
            _audioService = audioService;
            _pickupSpawnedSignal = pickupSpawnedSignal;

            _visualDataService = visualDataService;
            
            if (_pickupDespawnedSignal != null)
            {
               // Subscribed with the same handler that Dispose removes, so the names must stay in
               // step.
               _pickupDespawnedSignal.Event += OnPickedupDespawned;
            }
            else { _logger.LogError("Pickup signal not found!"); }

            if (_pickupSpawnedSignal != null)
            {
                _pickupSpawnedSignal.Event += OnPickupSpawned;
            }
            else { _logger.LogError("Pickup spawned signal not found!"); }

            if (_audioService == null)
            {
                _logger.LogError("Audio service not found!");
            }
        }

        public void Dispose()
        {
            if (_pickupSpawnedSignal != null) { _pickupSpawnedSignal.Event -= OnPickupSpawned; }

            if (_pickupDespawnedSignal != null) { _pickupDespawnedSignal.Event -= OnPickedupDespawned; }

            _pickupDespawnedSignal = null;
            _audioService = null;
            _logger = null;
        }

        private void OnPickedupDespawned(PickupDespawnInfo info)
        {
            // The visual data is fetched before the branch, because every path plays one of its
            // audio events.
            PickupVisualData pickupData = _visualDataService.GetPickup(info._spawnItemType);

            // A player controller on the despawn means the pickup was grabbed. Only a local
            // player's grab plays the grabbed sound, so a remote grab is silent. With no
            // controller, the despawn sound plays instead.
            if (info._basePlayerController != null) 
            { 
                if(info._isLocalPlayer) 
                { 
                    // Inside this branch the local-player flag passed to Play is always true.
                    _audioService.Play(pickupData.PickupGrabbed, info._position, info._isLocalPlayer); 
                }
            } 
            else { _audioService.Play(pickupData.PickupDespawned, info._position, info._isLocalPlayer); }

         
        }

        private void OnPickupSpawned(SpawnItemType pickupType, Vector2 position, bool wasDropped)
        {
            PickupVisualData pickupData = _visualDataService.GetPickup(pickupType);

            // wasDropped selects the dropped sound over the spawned sound. Both calls pass false
            // as the local-player flag.
            if (wasDropped)
            {
                 _audioService.Play(pickupData.PickupDropped, position, false);
            }
            else 
            {
                _audioService.Play(pickupData.PickupSpawned, position, false);
            }
            
        }
    }
}
