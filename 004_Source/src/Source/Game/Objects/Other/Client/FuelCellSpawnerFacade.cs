/*
 * Mirrors a networked fuel cell spawner entity onto a Unity object on the client. SetEntity binds
 * the entity and subscribes to its spawn event, which plays the optional particle effect.
 * OnEntitySpawned and each LateUpdate copy the entity's 2D position onto the transform. While a
 * spawn is scheduled, LateUpdate also drives a shader property from the remaining wind-up time,
 * using a material property block that Initialize prepares.
 */
using System;
using NorviRio.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.NeonService;
using UnityEngine;

namespace Source.Game.Objects.Other.Client
{
    public class FuelCellSpawnerFacade : SYBEVANBehaviour, IEntityFacade, IInitialize, IDisposable
    {
        /// <summary>
        /// Length of the shader ramp: with 3 seconds, the animation value stays 0 until
        /// TimeUntilNextSpawn drops below 3.
        /// </summary>
        [SerializeField] private float _windupTime = 3.0f;
        [SerializeField] private ParticleSystem _emitOnSpawn;
        [SerializeField] private Renderer _renderer;
        
        private Vector3 _position;
        private MaterialPropertyBlock _propertyBlock;
        private FuelCellSpawnerEntity _entity;
        
        public void Initialize()
        {
            // Initialise Material Property block.
            if (_renderer != null)
            {
                // Get material property block from the existing renderer.
                _propertyBlock = new MaterialPropertyBlock();
                // Copies any values already set on the renderer, so writing _Animate later keeps
                // them.
                _renderer.GetPropertyBlock(_propertyBlock);
            }
        }
        
        public void LateUpdate()
        {
            if (_entity != null && _transform != null)
            {
                // Only x and y come from the entity; z keeps whatever _position held, which is
                // zero by default.
                _position.x = _entity.Position.X;
                _position.y = _entity.Position.Y;
                _transform.position = _position;

                if (_renderer != null)
                {
                    // Update the animation property.
                    if (_entity.SpawnScheduled)
                    {
                        // Update Animation property w FuelCell Windup time.
                        float animationT = Mathf.Max(((1.0f - (_entity.TimeUntilNextSpawn / _windupTime))), 0.0f);
                        _propertyBlock.SetFloat(MaterialAnimateProperty, animationT);
                    }
                    else
                    {
                        // Reset material property.
                        _propertyBlock.SetFloat(MaterialAnimateProperty, 0);
                    }
    
                    // Apply material property.
                    _renderer.SetPropertyBlock(_propertyBlock);
                }
            }
        }
        
        public void Dispose()
        {
            _entity = null;
        }
        
        private void OnFuelCellSpawned()
        {
            if (_emitOnSpawn != null)
            {
                _emitOnSpawn.Play();
            }
        }
        
        /// <summary>
        /// Looked up once for the class, so the per-frame SetFloat calls pass an integer ID instead
        /// of a string.
        /// </summary>
        private static int MaterialAnimateProperty = Shader.PropertyToID("_Animate");

        #region IEntityFacade
        public void SetEntity(INetworkedEntity entity)
        {
            _entity = entity as FuelCellSpawnerEntity;
            _entity.OnFuelCellSpawned += OnFuelCellSpawned;
        }
        
        public void OnEntitySpawned()
        {
            _position.x = _entity.Position.X;
            _position.y = _entity.Position.Y;
            _transform.position = _position;
        }
        
        public void OnEntityDespawned()
        {
            // Unsubscribing must happen before _entity is nulled, because the entity is needed to
            // reach the event.
            _entity.OnFuelCellSpawned -= OnFuelCellSpawned;
            _entity = null;
            Destroy(gameObject);
        }
        
        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
            
        }
        
        public void OnSnapshotReceived()
        {
            
        }
        
        public bool SupportsEntityType(Type entityType)
        {
            return entityType == typeof(FuelCellSpawnerEntity);
        }
        #endregion
    }
}
