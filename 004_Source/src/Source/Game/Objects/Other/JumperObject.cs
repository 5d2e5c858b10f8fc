/*
 * Plays a visual effect on the client when a pawn hits a jumper. Initialize subscribes OnJumperHit
 * to the injected jumper-hit signal and Dispose removes it, so signal-driven effects play only
 * between those two calls.
 */
using System;
using Source.Core.ArmajetClientService;
using Source.Game.Data;
using Source.Game.Objects.Pawns.Client;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Objects.Other
{
    /// <summary>
    /// Jumper Object.
    /// </summary>
    public sealed class JumperObject : SYBEVANBehaviour, IInitialize, IDisposable
    {
        /// <summary>
        /// Setter-only injection stores the signal in a private field for Initialize and Dispose to
        /// use.
        /// </summary>
        [Inject]
        public JumperHitSignal JumperHitSignal { set => _jumperHitSignal = value; }
        
        [Inject]
        public IVisualEffectService VisualEffectService { set => _visualEffectService = value; }

        [SerializeField] private VisualEffectData _jumperVisualEffect;
        private JumperHitSignal _jumperHitSignal;
        private IVisualEffectService _visualEffectService;
        
        /// <summary>
        /// Initialise.
        /// </summary>
        public void Initialize()
        {
            if (_jumperHitSignal != null)
            {
                _jumperHitSignal.Event += OnJumperHit;
            }
        }
        
        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            if (_jumperHitSignal != null)
            {
                _jumperHitSignal.Event -= OnJumperHit;
            }
            
            _jumperHitSignal = null;
        }
        
        /// <summary>
        /// On Jumper Hit.
        /// </summary>
        /// <param name="pawn">Pawn that hit the jumper.</param>
        /// <param name="jumperPosition">Position of the Jumper Entity.</param>
        /// <param name="jumperRotation">Rotation of the Jumper Entity.</param>
        public void OnJumperHit(PawnFacade pawn, Vector2 jumperPosition, float jumperRotation)
        {
            // With no effect data assigned, a hit does nothing.
            if (_jumperVisualEffect != null)
            {
                bool isOwner = pawn.IsOwner;
                // The effect is placed at the jumper's position and turned about the Z axis by
                // jumperRotation in degrees, and the pawn's ownership flag is passed along.
                _visualEffectService.Play(_jumperVisualEffect, jumperPosition, Quaternion.Euler(0.0f, 0.0f, jumperRotation), isOwner, false);
            }
        }
    }
}
