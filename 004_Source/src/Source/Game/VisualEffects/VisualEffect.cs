/*
 * A pooled, tickable compound effect built from VisualEffectData. Configure creates a container
 * GameObject, requests an optional explosion light asynchronously and spawns one SubEmitter per
 * emitter entry, each loading its particle system under the container. Play positions and
 * activates the container, emits every sub-emitter, shows the light if it has loaded and records
 * the start time, and Tick hides the container and light once EffectDuration has passed. Release
 * destroys the container and light and returns the sub-emitters to their factory, and Configure
 * must come before Play.
 */
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Logging;
using Source.Core.ResourceServices;
using Source.Core.Tweens;
using Source.Game.Data;
using Source.Game.Graphics;
using System.Collections.Generic;
using UnityEngine;
using SYBEVAN.Tickers;

namespace Source.Game.VisualEffects
{
    public sealed class VisualEffect : Poolable, ITickable
    {
        #region Private Fields
        private ISBMLog _logger = default;
        private VisualEffectData _effect = default;
        private IFactory<SubEmitter> _subEmitterFactory = default;
        private GameObject _visualEffectContainer = default;
        private Transform _visualEffectTransform = default;
        private List<SubEmitter> _emitters = default;
        /// <summary>
        /// Time.time at the last Play, which Tick compares against.
        /// </summary>
        private float _startTime = 0.0f;
        private AnimatedPointLight _explosionLightInstance;
        /// <summary>
        /// Set by Play and cleared by Tick on expiry or by Stop, and Tick does nothing while it is
        /// false.
        /// </summary>
        private bool _played = false;
        /// <summary>
        /// Emitter count taken in Configure, and Play loops up to this count.
        /// </summary>
        private int _numEmitters = 0;
        private IResourceService _resourceService = default;
        private AssetLoadedHandler<GameObject> _explosionLightLoadedCallback = default;
        #endregion Private Fields

        #region Constructors
        internal VisualEffect(ISBMLog logger, IFactory<SubEmitter> subEmitterFactory, IResourceService resourceService)
        {
            _logger = logger;
            _subEmitterFactory = subEmitterFactory;
            _resourceService = resourceService;
            // Cached once, so every Configure reuses the same delegate.
            _explosionLightLoadedCallback = OnExplosionLightCreated;

            if (_subEmitterFactory == null)
            {
                _logger.LogError("Sub emitter factory reference not injected!");
            }

            if (_resourceService == null)
            {
                _logger.LogError("Resource service not injected!");
            }
        }
        #endregion Constructors

        #region Properties
        public VisualEffectData Effect
        {
            get { return _effect; }
        }

        public Transform Transform
        {
            get { return _visualEffectTransform; }
        }
        #endregion Properties

        #region Helper Methods
        public void Configure(VisualEffectData effect)
        {
            _effect = effect;
            // A fresh list for each Configure, which Release empties after despawning the
            // emitters.
            _emitters = new List<SubEmitter>();

            if (_effect != null)
            {
                string name = string.Empty;
                _visualEffectContainer = new GameObject(name);
                _visualEffectTransform = _visualEffectContainer.transform;

                // Only effects with a valid light reference load one; otherwise Play skips the
                // light.
                if (_effect.ExplosionLight.IsValid())
                {
                    _resourceService.GetAsset(_effect.ExplosionLight, _explosionLightLoadedCallback);
                }

                if (_subEmitterFactory != null)
                {
                    List<SubEmitterData> emitters = _effect.Emitters;
                    // With zero entries no emitter is spawned and Play emits nothing.
                    _numEmitters = emitters.Count;
                    if (_numEmitters > 0)
                    {
                        for (int i = 0; i < _numEmitters; ++i)
                        {
                            SubEmitterData data = emitters[i];
                            SubEmitter emitter = _subEmitterFactory.Spawn();
                            // Each emitter loads its particle system under the container and
                            // deactivates the container until Play.
                            emitter.CreateEmitter(data, _visualEffectTransform);
                            _emitters.Add(emitter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the tint to every emitter, and emitters whose asset is still loading keep it
        /// and apply it once loaded.
        /// </summary>
        public void SetEnemy(bool isEnemy)
        {
            if (_emitters != null)
            {
                int count = _emitters.Count;
                if (count > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        _emitters[i].SetEnemy(isEnemy);
                    }
                }
            }
        }

        public override void Release()
        {
            base.Release();

            if (_visualEffectContainer != null)
            {
                // Destroying the container also removes everything parented under it, including
                // loaded particle instances and the light.
                UnityEngine.Object.Destroy(_visualEffectContainer);
            }

            if (_subEmitterFactory != null && _emitters != null && _emitters.Count > 0)
            {
                for (int i = 0; i < _emitters.Count; ++i)
                {
                    SubEmitter emitter = _emitters[i];
                    // Each emitter is handed back to the sub-emitter factory.
                    _subEmitterFactory.Despawn(emitter);
                }

                _emitters.Clear();
            }

            if (_explosionLightInstance != null)
            {
                GameObject.Destroy(_explosionLightInstance.gameObject);
            }
        }

        public void Tick()
        {
            if (_played)
            {
                // For example, with EffectDuration 2 and Play at time 10, the effect is hidden on
                // the first tick after time 12.
                if (Time.time > _startTime + _effect.EffectDuration)
                {
                    if (_visualEffectContainer != null)
                    {
                        _visualEffectContainer.SetActive(false);

                        if (_explosionLightInstance != null)
                        {
                            _explosionLightInstance.HideLight();
                        }
                        _played = false;
                    }
                }
            }
        }

        public void Play(Vector3 localPosition, Quaternion rotation)
        {
            _played = true;

            if (_visualEffectContainer != null)
            {
                _visualEffectContainer.SetActive(true);
            }

            if (_visualEffectTransform != null)
            {
                // Position and rotation are local, so they are relative to the container's parent,
                // if it has one.
                _visualEffectTransform.localPosition = localPosition;
                _visualEffectTransform.localRotation = rotation;
            }

            for (int i = 0; i < _numEmitters; ++i)
            {
                SubEmitter emitter = _emitters[i];
                emitter.Emit();
            }

            if (_explosionLightInstance != null)
            {
                _explosionLightInstance.enabled = true;
                // The light is offset 1.8 units using the x of the container's right axis and the
                // y of its up axis, which gives (1.8, 1.8, 0) with no rotation.
                _explosionLightInstance.Transform.localPosition = new Vector3(_visualEffectTransform.right.x * 1.8f, _visualEffectTransform.up.y * 1.8f, 0.0f);
                _explosionLightInstance.ShowLight(true);
            }

            // The start time is recorded after emitting, so EffectDuration is measured from this
            // call.
            _startTime = Time.time;
        }

        public void Stop(int hash)
        {
            // Stop only clears the flag, so the container stays active and Tick no longer hides
            // it.
            _played = false;
        }

        private void OnExplosionLightCreated(GameObject lightPrefab, bool loaded)
        {
            // The light is instantiated as a child of the container, so it moves with it, and if
            // it finishes loading after Play it is first shown on the next Play.
            GameObject instance = GameObject.Instantiate(lightPrefab, _visualEffectTransform);
            _explosionLightInstance = instance.GetComponent<AnimatedPointLight>();
        }
        #endregion Helper Methods
    }

    public sealed class VisualEffectFactory : ObjectFactory<VisualEffect>
    {
        public VisualEffectFactory(SYBEVAN.DependencyInjection.Containers.IContainer container, int initialSize = 10) : base(container, initialSize)
        {
            
        }
    }
}
