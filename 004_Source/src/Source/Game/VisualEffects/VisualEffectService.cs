using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.Logging;
using Source.Core.AssetBundleServices;
using Source.Core.Audio;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Game.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Source.Game.VisualEffects
{
    /// <summary>
    ///     A visual effect service that is designed to allow clients to play VFX without the engagement of a manager.
    /// </summary>
    public sealed class VisualEffectService : IVisualEffectService, IDisposable
    {
        #region Private Fields

        /// <summary>
        ///     Game's audio service.
        /// </summary>
        private IAudioService _audioService;

        /// <summary>
        ///     Local reference to all loaded assets after they've been loaded.
        /// </summary>
        private List<VisualEffectData> _loadedEffectsData;

        /// <summary>
        ///     This lists exists to make object pooling business.
        /// </summary>
        private List<VisualEffect> _spawnedEffects;

        /// <summary>
        ///     Logger
        /// </summary>
        private ISBMLog _logger;

        /// <summary>
        ///     Pooler for Visual Effects.
        /// </summary>
        private IFactory<VisualEffect> _visualEffectFactory;

        /// <summary>
        ///     Handles scene transitions.
        /// </summary>
        private ISceneLoader _sceneLoader;

        /// <summary>
        ///     Handles asset bundles.
        /// </summary>
        private IResourceService _resourceService;

        /// <summary>
        ///     Internal representation of instance.
        /// </summary>
        private IVisualEffectService _visualEffectServiceImplementation;

        #endregion

        #region Public Constructors

        /// <summary>
        ///     Creates an instance of <see cref="VisualEffectService"/> with the provided arguments.
        /// </summary>
        /// <param name="logger">Needed to log shit.</param>
        /// <param name="resourceService">Allows the ability to load all VFX data.</param>
        /// <param name="audioService">Game's audio service.</param>
        public VisualEffectService(ISBMLog logger, IResourceService resourceService, IAudioService audioService, IFactory<VisualEffect> visualEffectsFactory, ISceneLoader sceneLoader)
        {
            _logger = logger;
            _loadedEffectsData = new List<VisualEffectData>();
            _spawnedEffects = new List<VisualEffect>();
            _sceneLoader = sceneLoader;
            _audioService = audioService;
            _visualEffectFactory = visualEffectsFactory;
            _resourceService = resourceService;

            // Missing dependencies are only logged, so the service is still built; later calls
            // guard most of these fields with null checks, but Load calls the factory directly.
            if (_audioService == null) 
            {
                _logger.LogError("Audio service is not injected!");
            }

            if (_visualEffectFactory == null)
            {
                _logger.LogError("Unable to obtain visual effect factory!");
            }

            if (_resourceService == null)
            {
                _logger.LogError("Resource service not found!");
            }

            if (_sceneLoader != null)
            {
                // This subscription is what recycles pooled effects when a match ends; Dispose
                // removes it so the loader does not keep calling into a disposed service.
                _sceneLoader.SceneChanged += OnSceneChanged;
            }
            else
            {
                _logger.LogError("Scene loader not found!");
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Handler that is invoked when assets have finished loading.
        /// </summary>
        public event VisualEffectAssetsLoadedHandler AssetsLoaded;

        /// <summary>
        ///     Read-only collection of currently loaded effects.
        /// </summary>
        public ReadOnlyCollection<VisualEffectData> Effects
        {
            // Effects returns null after Dispose, because Dispose sets the backing list to null.
            get { return (_loadedEffectsData != null ? _loadedEffectsData.AsReadOnly() : null); }
        }
        #endregion

        #region Public Methods
        /// <summary>
        ///     Cleans up after the service.
        /// </summary>
        public void Dispose()
        {
            // Unloading runs first, while the factory and list are still set, so every spawned
            // effect goes back to the factory before the references are dropped.
            UnloadAssets();

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged -= OnSceneChanged;
            }

            if (_visualEffectFactory != null)
            {
                _visualEffectFactory.Clear();
            }

            _audioService = null;
            _spawnedEffects = null;
            _loadedEffectsData = null;
            _sceneLoader = null;
            _visualEffectFactory = null;
        }

        /// <summary>
        ///     Loads a particular visual effect. This is used, in part, for pooling VFX for improved game performance.
        /// </summary>
        /// <param name="visualEffect">Visual effect to potentially pool.</param>
        public void Load(VisualEffectData visualEffect)
        {
            // At most one pooled instance exists per effect data, because a lookup comes before
            // any spawn; loading the same data twice does not spawn a second instance.
            VisualEffect effect = FindCreatedVisualEffect(visualEffect);

            if (effect == null)
            {
                // This call has no null check on the factory, so Load must not run after Dispose
                // or without an injected factory.
                effect = _visualEffectFactory.Spawn();
                effect.Configure(visualEffect);

                if (_spawnedEffects != null &&
                    !_spawnedEffects.Contains(effect))
                {
                    _spawnedEffects.Add(effect);
                }
            }
        }

        /// <summary>
        ///     Loads game's <see cref="VisualEffectData"/> assets.
        /// </summary>
        public void LoadVisualEffects()
        {
            if (_resourceService != null)
            {
                _resourceService.GetAllAssets<VisualEffectData>(AssetBundleUtility.GetAssetBundleName(AssetBundleType.data, string.Empty), OnAssetLoaded);
            }
        }

        /// <summary>
        ///     Unloads all visual effect assets.
        /// </summary>
        public void UnloadAssets()
        {
            if (_loadedEffectsData != null &&
                _loadedEffectsData.Count > 0)
            {
                _loadedEffectsData.Clear();
            }

            // Despawning needs both the factory and the list; if either is missing, the spawned
            // list is left as it is.
            if (_visualEffectFactory != null &&
                _spawnedEffects != null &&
                _spawnedEffects.Count > 0)
            {
                for (int i = 0; i < _spawnedEffects.Count; i++)
                {
                    VisualEffect effect = _spawnedEffects[i];

                    _visualEffectFactory.Despawn(effect);
                }

                _spawnedEffects.Clear();
            }
        }

        /// <summary>
        ///     Plays the visual effect at the provided local position.
        /// </summary>
        /// <param name="visualEffect">Visual effect to play.</param>
        /// <param name="localPosition">Local position to play it at.</param>
        /// <param name="isLocalPlayer">Is local player's weapon that fired.</param>
        public void Play(VisualEffectData visualEffect, Vector3 localPosition, bool isLocalPlayer = false, bool isEnemy = false)
        {
            // This overload has no rotation argument, so it plays with Quaternion.identity.
            Play(visualEffect, localPosition, Quaternion.identity, isLocalPlayer, isEnemy);
        }

        /// <summary>
        ///     Plays the visual effect at the provided local position and rotation.
        /// </summary>
        /// <param name="visualEffect">Visual effect to play.</param>
        /// <param name="localPosition">Local position to play it at.</param>
        /// <param name="rotation">Rotation to face.</param>
        /// <param name="isLocalPlayer">Is local player's weapon that fired.</param>
        public void Play(VisualEffectData visualEffect, Vector3 localPosition, Quaternion rotation, bool isLocalPlayer = false, bool isEnemy = false)
        {
            if (visualEffect != null)
            {
                // An instance that is already playing is reused and moved, so two plays of the
                // same data on the same frame share one instance.
                VisualEffect effect = FindOrCreateEffect(visualEffect);
                Play(effect, transformToFollow: null, localPosition, rotation, isLocalPlayer, isEnemy);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        ///     Plays the visual effect, attaching it to the provided transform.
        /// </summary>
        /// <param name="playingEffect">Visual effect to play.</param>
        /// <param name="localTransformToFollow">Transform to follow.</param>
        /// <param name="localPosition">Local position to play it at.</param>
        /// <param name="isLocalPlayer">Is local player's weapon that fired.</param>
        private void Play(VisualEffect playingEffect, Transform transformToFollow, Vector3 localPosition, Quaternion localRotation, bool isLocalPlayer = false, bool isEnemy = false)
        {
            if (_spawnedEffects != null &&
                playingEffect != null &&
                playingEffect.Effect != null &&
                                  playingEffect.Transform != null)
            {
               
                // The public overloads pass a null transform here, so the effect is unparented and
                // the position is taken in world space.
                playingEffect.Transform.SetParent(transformToFollow);
                playingEffect.SetEnemy(isEnemy);
                playingEffect.Play(localPosition, localRotation);

                // This adds effects that were created on demand, so they are despawned on the next
                // scene change or unload.
                if (_spawnedEffects != null &&
                    !_spawnedEffects.Contains(playingEffect))
                {
                    _spawnedEffects.Add(playingEffect);
                }

                if (_audioService != null)
                {
                    // The sound follows the transform when there is one; otherwise it plays once
                    // at a fixed position.
                    if (transformToFollow != null)
                    {
                        _audioService.Play(playingEffect.Effect.AudioEvent, transformToFollow, isLocalPlayer);
                    }
                    else
                    {
                        _audioService.Play(playingEffect.Effect.AudioEvent, localPosition, isLocalPlayer);
                    }
                }
            }
        }

        /// <summary>
        ///     Finds or creates the visual effect.
        /// </summary>
        /// <param name="visualEffect">Effect to search for.</param>
        /// <returns>The instance.</returns>
        private VisualEffect FindOrCreateEffect(VisualEffectData visualEffect)
        {
            // Unlike Load, this does not add the new instance to the pool list; Play adds it once
            // playback succeeds.
            VisualEffect effect = FindCreatedVisualEffect(visualEffect);

            if (effect == null)
            {
                effect = _visualEffectFactory.Spawn();
                effect.Configure(visualEffect);
            }

            return effect;
        }

        /// <summary>
        ///     Finds some visual effect that is created and already pooled.
        /// </summary>
        /// <param name="effect">Effect data to find.</param>
        /// <returns>The instance, if found.</returns>
        private VisualEffect FindCreatedVisualEffect(VisualEffectData effect)
        {
            VisualEffect effectToReturn = null;

            if (_spawnedEffects != null &&
                _spawnedEffects.Count > 0)
            {
                int count = _spawnedEffects.Count;
                for (int i = 0; i < count; i++)
                {
                    VisualEffect visualEffect = _spawnedEffects[i];

                    if (visualEffect != null &&
                        visualEffect.Effect == effect)
                    {
                        effectToReturn = visualEffect;
                        break;
                    }
                }
            }

            return effectToReturn;
        }

        /// <summary>
        ///     Invoked when assets have been loaded.
        /// </summary>
        /// <param name="effects">List of visual effects loaded.</param>
        private void OnAssetLoaded(VisualEffectData[] effects)
        {
            // An empty or null result is logged as an error, but AssetsLoaded still fires, so
            // listeners are never left waiting.
            if (effects != null &&
                effects.Length > 0 &&
                _loadedEffectsData != null )
            {
                for (int i = 0; i < effects.Length; i++)
                {
                    VisualEffectData vfxData = effects[i];

                    // Assets are appended without a duplicate check, so calling LoadVisualEffects
                    // twice stores every entry twice.
                    _loadedEffectsData.Add(vfxData);
                }
            }
            else
            {
                _logger.LogError("No visual effects loaded!");
            }

            AssetsLoaded?.Invoke();
        }


        /// <summary>
        ///     Invoked when a scene change occurs.
        /// </summary>
        /// <param name="oldScene">Old scene.</param>
        /// <param name="newScene">New scene.</param>
        private void OnSceneChanged(string oldScene, string newScene)
        {
            // Despawning on leaving gameplay and preloading on entering gameplay are two separate
            // checks; a gameplay-to-gameplay change does both, in that order.
            if (oldScene == SceneNames.Gameplay &&
                _visualEffectFactory != null &&
                _spawnedEffects != null &&
                _spawnedEffects.Count > 0)
            {
                for (int i = 0; i < _spawnedEffects.Count; i++)
                {
                    VisualEffect effect = _spawnedEffects[i];

                    _visualEffectFactory.Despawn(effect);
                }

                _spawnedEffects.Clear();
            }

            if (newScene == SceneNames.Gameplay &&
                _loadedEffectsData != null &&
                _loadedEffectsData.Count > 0)
            {
                int count = _loadedEffectsData.Count;
                for (int i = 0; i < count; i++)
                {
                    VisualEffectData effect = _loadedEffectsData[i];

                    // The pool is warmed with one instance per loaded data asset, so the first
                    // Play of each effect during a match does not spawn.
                    Load(effect);
                }
            }
        }
        #endregion
    }
}
