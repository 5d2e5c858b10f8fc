/*
 * Connects local pawn hits to a pooled blood spurt factory for as long as the service lives. The
 * constructor registers the hit handler. When the signal or the factory was not injected, it logs
 * an error instead of throwing. Dispose unregisters the handler, clears the factory and drops its
 * references. A finished squib is handed back to the factory through OnSquibAnimationComplete.
 */
using System;

using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;

using Source.Core.ArmajetClientService;
using Source.Game.Factories;
using Source.Game.VisualEffects;

using UnityEngine;

using Vector2D = NorviRio.Core.Vector2D;

namespace Source.Game
{
    public sealed class BloodSquibService : IDisposable
    {
        private LocalPawnHitSignal _pawnHitSignal;

        private ISBMLog _logger;
        private BloodSpurtFactory _bloodSpurtFactory;

        public BloodSquibService(LocalPawnHitSignal playerHitSignal, ISBMLog logger, BloodSpurtFactory bloodSpurtFactory)
        {
            _logger = logger;
            _pawnHitSignal = playerHitSignal;
            _bloodSpurtFactory = bloodSpurtFactory;

            
            if (_pawnHitSignal != null)
            {
                // This same method group is passed to UnRegister in Dispose, so the two calls must
                // keep matching.
                _pawnHitSignal.Register(OnPlayerDamaged);
            }
            else
            {
                _logger.LogError("_pawnHitSignal Failed to be injected into the Blood Squib Service");
            }

            if (_bloodSpurtFactory == null)
            {
                _logger.LogError("Blood Spurt Factory failed to be injected into the Blood Squib Service");
            }
        }

        public void Dispose()
        {
            if (_pawnHitSignal != null)
            {
                _pawnHitSignal.UnRegister(OnPlayerDamaged);
            }
            
            if (_bloodSpurtFactory != null)
            {
                // The factory is cleared when the service is disposed, so this service acts as the
                // owner of its pool.
                _bloodSpurtFactory.Clear();
            }

            _logger = null;
            _pawnHitSignal = null;
        }

        private void OnPlayerDamaged(Vector2D hitLocation, Vector2D normal, Vector2D velocity)
        {
        }

        private void OnSquibAnimationComplete(BloodSquib sourceSquib)
        {
            _bloodSpurtFactory.Despawn(sourceSquib);
            // The handler detaches itself from the returned squib. Without this, a reused squib
            // would call it again each time it finishes.
            sourceSquib.BloodBurstComplete -= OnSquibAnimationComplete;
        }
    }
}
