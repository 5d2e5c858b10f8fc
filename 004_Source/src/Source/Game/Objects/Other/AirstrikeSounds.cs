/*
 * Plays an inbound voice line when an airstrike starts, choosing the line by who called it
 * relative to the local player. Dependencies come through setter-only injected properties;
 * Initialize subscribes to the airstrike signal, and Dispose unsubscribes and drops it.
 */
using System;
using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using Source.Core.ArmajetClientService;
using UnityEngine;


namespace Source.Game.Objects.Other
{
    public sealed class AirstrikeSounds : SYBEVANBehaviour, IInitialize, IDisposable
    {
        [SerializeField] private AudioEvent _airstrikeInboundVO;
        [SerializeField] private AudioEvent _friendlyAirstrikeInboundVO;
        [SerializeField] private AudioEvent _enemyAirstrikeInboundVO;

        private AirstrikeStartedSignal _airstrikeStartedSignal;
        private IAudioService _audioService;
        private IArmajetClientService _clientService;

        [Inject] public AirstrikeStartedSignal AirstrikeStartedSignal
        {
            set => _airstrikeStartedSignal = value;
        }
        
        [Inject] public IAudioService AudioService
        {
            set => _audioService = value;
        }

        [Inject] public IArmajetClientService ArmajetClientService
        {
            set => _clientService = value;
        }

        public void Initialize()
        {
            if (_airstrikeStartedSignal != null)
            {
                _airstrikeStartedSignal.Event += OnAirstrikeStarted;
            }
        }

        public void Dispose()
        {
            if(_airstrikeStartedSignal != null)
            {
                _airstrikeStartedSignal.Event -= OnAirstrikeStarted;
            }

            _airstrikeStartedSignal = null;
        }

        public void OnAirstrikeStarted(BasePlayerController player)
        {
            AudioEvent audioEvent = _airstrikeInboundVO;
            // The generic line is used when the caller is the owner or no local player exists, the
            // friendly line for the local player's team, and the enemy line otherwise; the
            // LocalPlayer check comes first, so CompareTeam never receives null.
            if (player.IsOwner || _clientService.GameInstance.LocalPlayer == null)
            {
                audioEvent = _airstrikeInboundVO;
            }
            else if (player.CompareTeam(_clientService.GameInstance.LocalPlayer))
            {
                audioEvent = _friendlyAirstrikeInboundVO;
            }
            else
            {
                audioEvent = _enemyAirstrikeInboundVO;
            }

            // A line left unassigned in the inspector is skipped; the sound plays at the origin
            // with the caller's ownership flag.
            if (audioEvent != null)
            {
                _audioService.Play(audioEvent, Vector3.zero, player.IsOwner);
            }
        }
    }
}
