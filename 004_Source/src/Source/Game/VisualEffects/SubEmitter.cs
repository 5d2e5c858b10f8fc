/*
 * Wraps one particle system of a compound effect, loaded asynchronously through the resource
 * service and instantiated under the parent given to CreateEmitter. An enemy or friendly tint can
 * be requested before the asset arrives: the request is kept in a nullable flag and applied in the
 * load callback. Release returns the object to its pool and destroys the instance, while Dispose
 * destroys it and drops every reference. SubEmitterFactory pools these objects through the
 * dependency container.
 */
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Logging;
using Source.Core.ResourceServices;
using Source.Game.Data;
using System;
using UnityEngine;

namespace Source.Game.VisualEffects
{
    internal class SubEmitter : Poolable, IDisposable
    {
        /// <summary>
        /// Distant position where new instances appear; Emit calls Reset on the transform before
        /// emitting.
        /// </summary>
        private static readonly Vector3 InitialSpawnPosition = Vector3.one * -999.0f;

        private ISBMLog _logger = default;
        private ParticleSystem _particleSystem = default;
        private SubEmitterData _data = default;
        private Transform _parent = default;
        private IResourceService _resourceService = default;
        /// <summary>
        /// Delegate created once in the constructor, so every GetAsset call reuses it.
        /// </summary>
        private AssetLoadedHandler<GameObject> _effectLoadedCallback = default;
        /// <summary>
        /// Null until SetEnemy is called. It holds the pending tint choice across the asynchronous
        /// load and is cleared by Release.
        /// </summary>
        private bool? _isEnemy = default;

        public SubEmitter(ISBMLog logger, IResourceService resourceService)
        {
            _logger = logger;
            _resourceService = resourceService;
            _effectLoadedCallback = OnEffectLoadedCallback;

            if (_resourceService == null)
            {
                _logger.LogError("Resource service not injecetd!");
            }
        }

        public void Dispose()
        {
            if (_particleSystem != null)
            {
                UnityEngine.Object.Destroy(_particleSystem.gameObject);
            }

            _logger = null;
            _resourceService = null;
            _effectLoadedCallback = null;
            _parent = null;
            _particleSystem = null;
        }

        public void CreateEmitter(SubEmitterData data, Transform parent)
        {
            _data = data;
            _parent = parent;
            // The shared parent container is deactivated when an emitter is created, and
            // VisualEffect.Play activates it again.
            _parent.gameObject.SetActive(false);

            _resourceService.GetAsset(data.ParticleSystem, _effectLoadedCallback);
        }

        public void SetEnemy(bool isEnemy)
        {
            // Before the asset finishes loading the particle system is null and the tint is
            // skipped here; it is reapplied once loading completes.
            _isEnemy = isEnemy;
            if (_data.IsColorized && _particleSystem != null)
            {
                var main = _particleSystem.main;
                main.startColor = isEnemy ? _data.EnemyColor : _data.FriendlyColor;
            }
        }

        public void Emit()
        {
            if (_particleSystem != null)
            {
                Transform transform = _particleSystem.transform;
                transform.Reset();
                // Emits EmissionCount particles immediately as one burst.
                _particleSystem.Emit(_data.EmissionCount);
            }
        }

        public override void Release()
        {
            base.Release();
            _isEnemy = null;

            if (_particleSystem != null)
            {
                UnityEngine.Object.Destroy(_particleSystem.gameObject);
                _particleSystem = null;
            }
        }

        private void OnEffectLoadedCallback(GameObject prefab, bool loaded)
        {
            // The instance is parented under the stored parent, so it follows that container's
            // transform and active state.
            GameObject instance = GameObject.Instantiate(prefab, InitialSpawnPosition, Quaternion.identity, _parent);
            // If the prefab root has no ParticleSystem this yields null, and SetEnemy and Emit
            // then do nothing.
            _particleSystem = instance.GetComponent<ParticleSystem>();
            if (_isEnemy.HasValue)
            {
                SetEnemy(_isEnemy.Value);
            }
        }
    }

    internal sealed class SubEmitterFactory : ObjectFactory<SubEmitter>
    {
        internal SubEmitterFactory(SYBEVAN.DependencyInjection.Containers.IContainer container, int initialSize = 10) : base(container, initialSize)
        {
            
        }
    }
}
