/*
 * Shows a networked flame entity on the client as a particle effect plus a point light, both
 * created as children when the entity spawns. While an entity is bound, LateUpdate follows its 2D
 * position. Despawning does not remove the object at once. OnEntityDespawned stops emission, hides
 * the light and raises _despawn, and LateUpdate destroys the light, this object and the effect
 * once the particles have finished. OnDestroy unregisters the facade from the Neon service only if
 * an entity is still bound.
 */
using System;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.ArmajetClientService;
using Source.Core.NeonService;
using Source.Game.Graphics;
using UnityEngine;

namespace Source.Game.Objects.Other.Client
{
   /// <summary>
    /// NeonFlameFacade.
    /// </summary>
    public class NeonFlameFacade : SYBEVANBehaviour, IEntityFacade, IInitialize
    { 
        [Inject]
        public INeonService NeonService { private get => _neonService; set => _neonService = value; }
        
        [Inject] private IArmajetClientService ArmajetClientService { get; set; }
        
        [SerializeField] private ParticleSystem _flameEffectPrefab;
        [SerializeField] private AnimatedPointLight _flameLightPrefab;
        
        /// <summary>
        /// Distance the light is moved along its own up axis above the flame's origin.
        /// </summary>
        private float LightPositionOffset = 1.5f;
        
        private Vector3 _position;
        private NorviRio.Core.FlameEntity _entity;
        private ParticleSystem _visualAsset;
        private INeonService _neonService;
        private bool _despawn;
        private AnimatedPointLight _flameLightInstance;
        
        /// <summary>
        /// Initialise.
        /// </summary>
        public void Initialize()
        {
        }
        
        /// <summary>
        /// LateUpdate.
        /// </summary>
        public void LateUpdate()
        {
            if (_entity != null && _transform != null)
            {
                _position.x = _entity.Position.X;
                _position.y = _entity.Position.Y;
                _transform.position = _position;
            }

            if (_despawn)
            {
                // Waits for the last emitted particles to die out, so the flame fades instead of
                // vanishing; a missing effect counts as finished.
                if (_visualAsset == null || _visualAsset.IsAlive() == false)
                {
                    if (_flameLightInstance != null)
                    {
                        Destroy(_flameLightInstance.gameObject);
                    }
                    
                    Destroy(gameObject);
                    if (_visualAsset != null)
                    {
                        Destroy(_visualAsset.gameObject);
                    }
                    
                    // Destroy only takes effect at the end of the frame, so clearing the flag
                    // keeps the destroys from being issued again before then.
                    _despawn = false;
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // OnEntityDespawned has already nulled the entity, so unregistering here only happens
            // when the object is destroyed while still bound.
            if (_entity != null)
            {
                _neonService.UnregisterFacade(_entity);
            }
            
            _entity = null;
        }

        #region IEntityFacade
        public void SetEntity(INetworkedEntity entity)
        {
            _entity = entity as NorviRio.Core.FlameEntity;
        }
        
        public void OnEntitySpawned()
        {
            _position.x = _entity.Position.X;
            _position.y = _entity.Position.Y;
            _transform.position = _position;

            if (_flameEffectPrefab != null)
            {
                _visualAsset = Instantiate(_flameEffectPrefab, _transform);
                var particleSystemRenderer = _visualAsset.GetComponent<ParticleSystemRenderer>();
                
                // True when the flame's owner shares the local player's team, not only when the
                // local player owns it. It is false when there is no local player or no owner.
                bool isOwner = ArmajetClientService.LocalPlayer != null && _entity.Owner != null && _entity.Owner.CompareTeam(ArmajetClientService.LocalPlayer.Team);
                // Reading renderer.material gives this renderer its own material instance, so the
                // flag does not change other flames.
                particleSystemRenderer.material.SetFloat("_Freindly", isOwner ? 1 : 0);
                
                _visualAsset.Play();
            }
            
            if (_flameLightPrefab != null)
            {
                _flameLightInstance = Instantiate(_flameLightPrefab, _transform);
                // Resetting to the parent's origin first makes the upward offset below relative to
                // the flame.
                _flameLightInstance.Transform.localPosition = Vector3.zero;
                _flameLightInstance.transform.Translate(Vector3.up * LightPositionOffset);
                _flameLightInstance.ShowLight(false);
            }
        }

        public void OnEntityDespawned()
        {
            _despawn = true;
            _entity = null;
            
            if (_visualAsset != null)
            {
                _visualAsset.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }

            if (_flameLightInstance != null)
            {
                _flameLightInstance.HideLight();
            }
        }
        
        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
        }

        public void OnSnapshotReceived()
        {
        }

        public bool SupportsEntityType(Type entityType)
        {
            return entityType == typeof(NorviRio.Core.FlameEntity);
        }
        #endregion
    }
}
