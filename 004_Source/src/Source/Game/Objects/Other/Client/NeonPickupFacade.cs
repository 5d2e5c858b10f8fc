/*
 * Shows a networked pickup on the client and smooths its movement between game ticks. Initialize
 * creates an optional shadow, subscribes PostGameTick to the game tick signal and builds an
 * interpolator from the client timestep. Each tick records the entity's position as a frame, and
 * each LateUpdate places the transform at a position interpolated from those frames. Spawning
 * seeds the interpolator and creates the visual. Despawning clears the entity and destroys the
 * object, and OnDestroy unregisters the facade, removes the shadow and unsubscribes from the tick
 * signal.
 */
using System;
using NorviRio.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.ArmajetClientService;
using Source.Core.NeonService;
using Source.Game.Graphics;
using Source.Game.Objects.Pickups;
using Source.Game.Util;
using Source.Game.VisualEffects.Player;
using UnityEngine;

namespace Source.Game.Objects.Other.Client
{
    /// <summary>.
    /// NeonPickupFacade.
    /// </summary>
    public class NeonPickupFacade : SYBEVANBehaviour, IEntityFacade, IInitialize
    {
        [Inject]
        public INeonService NeonService
        {
            private get => _neonService;
            set => _neonService = value;
        }
        
        [SerializeField] private PickupVisualController _visualPrefab;

        [SerializeField] private ActorShadow _shadowPrefab;
            
        [Inject] public PostGameTickSignal PostGameTickSignal { get; set; }
        
        [Inject] public IArmajetClientService ArmajetClientService { get; set; }
        
        private Vector3 _position;
        private PickupBase _entity;
        private PickupVisualController _visualController;
        private INeonService _neonService;
        private ActorShadow _actorShadowInstance;
        
        private Interpolator<PickupFrame> _interpolator;
        
        public bool IsFuelCell => _entity is FuelCellPickup;
        public void Initialize()
        {
            if (_shadowPrefab != null)
            {
                _actorShadowInstance = Instantiate(_shadowPrefab, _transform);
                _actorShadowInstance.Inject(ArmajetClientService);
            }
            
            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event += PostGameTick;
            }
            
            // Uses the injected ArmajetClientService, so injection must be finished before
            // Initialize runs.
            _interpolator = new Interpolator<PickupFrame>(ArmajetClientService.Timestep);
        }

        private void PostGameTick(float dt)
        {
            // Recorded once per game tick, after the tick, so the frames hold the simulated
            // positions that the interpolator blends between.
            _interpolator.AppendFrame(new PickupFrame
            {
                Pos = _entity.Position,
            });
        }

        public void LateUpdate()
        {
            if (_entity != null && _transform != null)
            {
                // The transform follows the interpolated frame rather than the raw entity
                // position, so movement shown between ticks is smoothed.
                PickupFrame frame = _interpolator.Interpolate();
                
                _position.x = frame.Pos.X;
                _position.y = frame.Pos.Y;
                _transform.position = _position;
            }
        }

        #region IEntityFacade
        public void SetEntity(INetworkedEntity entity)
        {
            _entity = entity as PickupBase;
            // The shadow exists only if Initialize ran first, so the per-tick update flag is set
            // only in that order.
            if (_actorShadowInstance != null)
            {
                // Fuel cells and double damage pickups get a shadow refreshed every tick. With a
                // null entity, the ?. yields null and the test fails.
                if (_entity is FuelCellPickup || _entity?.PickupType == SpawnItemType.DoubleDamage)
                {
                    _actorShadowInstance.UpdateOnTick = true;
                }
            }
        }
        
        public void OnEntitySpawned()
        {
            // Seeding with the spawn position gives Interpolate a valid frame before the first
            // tick arrives.
            _interpolator.Init(new PickupFrame
            {
                Pos = _entity.Position,
            });
            
            _position.x = _entity.Position.X;
            _position.y = _entity.Position.Y;
            _transform.position = _position;
            
            if (_visualPrefab != null)
            {
                _visualController = Instantiate(_visualPrefab, _transform);
                _visualController.PlaySpawnEffect(_entity.WasDropped);
            }

            if (_actorShadowInstance != null)
            {
                _actorShadowInstance.Display(true);
            }
        }
        
        public void OnEntityDespawned()
        {
            // Nulling the entity first means OnDestroy skips UnregisterFacade for a normal
            // despawn.
            _entity = null;
            Destroy(gameObject);
            // Destroy is deferred to the end of the frame, so the despawn effect is still started
            // on the live controller.
            if (_visualController != null)
            {
                _visualController.PlayDespawnEffect();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_entity != null)
            {
                _neonService.UnregisterFacade(_entity);
            }
            
            _entity = null;
            if (_actorShadowInstance != null)
            {
                Destroy(_actorShadowInstance);
            }
            
            if (PostGameTickSignal != null)
            {
                // Removes the handler so the signal no longer calls into the destroyed facade.
                PostGameTickSignal.Event -= PostGameTick;
            }
            
            _actorShadowInstance = null;
        }

        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
        }

        public void OnSnapshotReceived()
        {
        }

        public bool SupportsEntityType(Type entityType)
        {
            // IsSubclassOf is false for PickupBase itself, so only derived pickup types match.
            return entityType.IsSubclassOf(typeof(PickupBase));
        }
        #endregion

        private struct PickupFrame : IInterpolator<PickupFrame>
        {
            public Vector2D Pos;

            public PickupFrame Lerp(ref PickupFrame lhs, ref PickupFrame rhs, ref float t)
            {
                PickupFrame frame = new PickupFrame
                {
                    Pos = Vector2D.Lerp(lhs.Pos, rhs.Pos, t),
                };
                
                return frame;
            }
        }
    }
}
