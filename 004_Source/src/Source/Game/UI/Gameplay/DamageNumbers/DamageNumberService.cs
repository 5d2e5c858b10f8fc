/*
 * Spawns damage numbers for hits involving the local player. The constructor subscribes to the
 * pawn-damaged signal and to ShowDamageNumberSignal, which toggles _show. Each qualifying hit
 * takes a DamageNumber from the factory and gives it a start point, an end point one unit higher,
 * and a colour. Dispose clears the pool and removes both subscriptions.
 */
using System;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.Util;
using Source.Core.WebServices;
using SYBEVAN.Logging;
using UnityEngine;

namespace Source.Game.UI.Gameplay.DamageNumbers
{
    public sealed class DamageNumberService : IDisposable
    {
        /// <summary>
        /// The start point is raised 3 units above the hit point and floats 1 unit up to the end
        /// point, and the X and Y offsets bound a random jitter of ±1 and ±0.5.
        /// </summary>
        private const float DamageNumberYStartOffSet = 3.0f;
        private const float DamageNumberYEndOffSet = 1f;
        private const float DamageNumberXOffSet = 1f;
        private const float DamageNumberYOffSet = 0.5f;

        private ISBMLog _logger;
        private DamageNumberFactory _damageNumberFactory;
        private ShowDamageNumberSignal _showDamageNumberSignal;
        private bool _show;

        private IDataService _dataService;
        private PawnDamagedSignal _pawnDamagedSignal;
        /// <summary>
        /// Reused as scratch values on every hit; ShowDamage gets copies because Vector2 is a
        /// struct.
        /// </summary>
        private Vector2 _startPosition;
        private Vector2 _randomOffset;
        private CustomColors _customColours;
        private IAudioService _audioService;

        /// <summary>
        /// Missing dependencies are only logged, so a service built with a null signal never reacts
        /// to that signal.
        /// </summary>
        public DamageNumberService(ISBMLog logger, DamageNumberFactory factory, ShowDamageNumberSignal showDamageNumberSignal, IDataService dataService, PawnDamagedSignal pawnDamagedSignal, CustomColors customColors)
        {
            _logger = logger;
            _damageNumberFactory = factory;
            _showDamageNumberSignal = showDamageNumberSignal;
            _dataService = dataService;
            _pawnDamagedSignal = pawnDamagedSignal;
            _customColours = customColors;

            _show = true;

            if (_showDamageNumberSignal != null)
            {
                _showDamageNumberSignal.Event += OnShowDamageNumbers;
            }
            else
            {
                _logger.LogError("Show damage number signal not found!");
            }

            if (_damageNumberFactory == null)
            {
                _logger.LogError("Damage number factory not found!");
            }
            
            if (_dataService == null)
            {
                _logger.LogError("Data service not found!");
            }

            if (_pawnDamagedSignal != null)
            {
                _pawnDamagedSignal.Event += OnPlayerDamaged;
            }
            else
            {
                _logger.LogError("Player damaged signal not found!");
            }

            if (_customColours == null)
            {
                _logger.LogError("Custom colours not found!");
            }
        }

        public void Dispose()
        {
            if (_damageNumberFactory != null)
            {
                _damageNumberFactory.Clear();
            }
            
            if (_showDamageNumberSignal != null)
            {
                _showDamageNumberSignal.Event -= OnShowDamageNumbers;
            }
           
            if (_pawnDamagedSignal != null)
            {
                _pawnDamagedSignal.Event -= OnPlayerDamaged;
            }

            _showDamageNumberSignal = null;
            _damageNumberFactory = null;
            _pawnDamagedSignal = null;
            _customColours = null;
        }

        private void OnShowDamageNumbers(bool show)
        {
            _show = show;
        }
        
        private void OnPlayerDamaged(BasePlayerController victim, BasePlayerController instigator, DamageInfo damageInfo)
        {
            // Zero or negative damage, a missing victim or instigator, or numbers switched off all
            // produce nothing.
            if (_show && victim != null && instigator != null && damageInfo.Damage > 0)
            {
                // Only hits the local player dealt or received are shown.
                if (instigator.IsOwner || victim.IsOwner)
                {
                    var isVictimOwner = victim.IsOwner;

                    DamageNumber number = _damageNumberFactory.Spawn();
					
                    _startPosition.x = victim.ControlledEntity.Position.X;
                    _startPosition.y = victim.ControlledEntity.Position.Y;

                    // A moveable hit entity replaces the victim's position as the anchor.
                    if (damageInfo.HitEntity is IMoveableEntity hitEntity)
                    {
                        _startPosition.x = hitEntity.Position.X;
                        _startPosition.y = hitEntity.Position.Y;
                    }

                    // Example: a victim at (10, 5) with jitter (0.4, -0.2) gives a start of (10.4,
                    // 7.8) and an end of (10.4, 8.8).
                    _randomOffset.x = UnityEngine.Random.Range(-DamageNumberXOffSet, DamageNumberXOffSet);
                    _randomOffset.y = UnityEngine.Random.Range(-DamageNumberYOffSet, DamageNumberYOffSet);

                    _startPosition.y += DamageNumberYStartOffSet;
                    _startPosition.x += _randomOffset.x;
                    _startPosition.y += _randomOffset.y;
					
                    // The same field is reused as the end delta, pointing straight up by
                    // DamageNumberYEndOffSet.
                    _randomOffset.x = 0;
                    _randomOffset.y = DamageNumberYEndOffSet;

                    // If the local player is both victim and instigator, the received colour is
                    // used.
                    number.ShowDamage(_startPosition, (_startPosition + _randomOffset), damageInfo.Damage, isVictimOwner ? _customColours.DamageReceived : _customColours.DamageDealt);
                }
            }
        }
    }
}
