/*
 * Shows a networked projectile entity as a pooled Unity object. Awake caches component counts,
 * trail widths and callback delegates. PullInject supplies services, and Initialize hooks the
 * post-tick signal. SetEntity binds the entity's bounce, explode and predicted-damage events, and
 * OnEntitySpawned sets the team colors, the moving audio and a fresh interpolator. After that,
 * PostGameTick buffers one frame per simulation tick and LateUpdate places and rotates the
 * transform from interpolated frames. An explode callback leads to Explode, which plays effects
 * and calls Release; Release hides the body at once and lets the trails fade in TrailOff before
 * the object is deactivated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorviRio.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Tuples;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.NeonService;
using Source.Core.Util;
using Source.Game.Data;
using Source.Game.UI.Gameplay;
using Source.Game.Util;
using Source.Game.VisualEffects;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Source.Game.Objects.Projectiles
{
    public sealed class ProjectileFacade : SYBEVANBehaviour, IPoolable, IEntityFacade, IPullInject, IInitialize, IDisposable
    {
        /// <summary>
        /// Raised by Explode after the hit effects are played and just before Release, with this
        /// facade as the argument.
        /// </summary>
        public event ProjectileFacadeExploded ProjectileFacadeExplodedEvent;

        public ProjectileEntity ProjectileEntity => _entity;

        [Header("Trails")]
        [SerializeField] private float _timeTilDespawn = 0.25f;

        [Header("Colors")]
        [SerializeField] private Color _enemyColor = new Color(1,0.4639f,0.2784f,1);
        [SerializeField] private Color _enemyColorLast = new Color(1,0.4639f,0.2784f,0);
        [SerializeField] private Color _friendlyColor = new Color(0.4745f,0.6313f,1,1);
        [SerializeField] private Color _friendlyColorLast = new Color(0.4745f,0.6313f,1,0);

        /// <summary>
        /// Compared against the squared speed in LateUpdate, so rotation follows velocity only
        /// while speed is at least 1.
        /// </summary>
        private const float MinVelocity = 1f;
        /// <summary>
        /// Width set on both ends of every scaled trail while TrailOff runs; OnEntitySpawned
        /// restores the widths captured in Awake.
        /// </summary>
        private const float DespawnTrailWidth = 0.0625f;
        /// <summary>
        /// Lifetime span over which the muzzle offset shrinks to zero; at Lifetime 0.1 the offset
        /// is half its starting value, and from 0.2 on it is gone.
        /// </summary>
        private const float SpawnOffsetLerpTime = 0.2f;

        private ProjectileEntity _entity;
        /// <summary>
        /// Scratch vectors reused to avoid allocations; each method overwrites only x and y, so
        /// their contents are meaningful only right after being filled, and _cachedVector3.z stays
        /// 0.
        /// </summary>
        private Vector2 _cachedVector2;
        private Vector3 _cachedVector3;
        /// <summary>
        /// Makes OnSnapshotReceived evaluate a stick only once per spawn; Release clears it.
        /// </summary>
        private bool _gotStuck;
        /// <summary>
        /// Character the projectile stuck to; Release needs it so it can fire the stuck signal with
        /// false for that player's ID.
        /// </summary>
        private CharacterEntity _stuckVictim;

        private ProjectileVisualData _visualData;
        /// <summary>
        /// Whether the projectile's owner is the local player, taken from the entity in SetEntity
        /// and passed to every audio and effect call.
        /// </summary>
        private bool _isOwner;
        /// <summary>
        /// True from OnEntitySpawned until the object is deactivated by Release or at the end of
        /// TrailOff.
        /// </summary>
        private bool _active;

        [SerializeField] private Renderer _projectileRenderer;
        [SerializeField] private ParticleSystem _projectileParticleSystem;
        [SerializeField] private Animator _trailAnimator;
        [SerializeField] private bool _scaleTrail;
        [SerializeField] private List<RibbonTrial> _ribbonTrails;
        [SerializeField] private List<TrailRenderer> _trailRenderer;
        [SerializeField] private List<ParticleSystem> _particleSystems;
        [SerializeField] private List<ParticleSystem> _tintableParticles;
        [SerializeField] private List<SpriteRenderer> _tintSprites;

        private GameObject _gameObject;

        /// <summary>
        /// List sizes cached once in Awake; the loops below trust these instead of re-reading
        /// Count, so the serialized lists are not expected to change after Awake.
        /// </summary>
        private int _numRibbons;
        private int _numTrails;
        private int _numParticles;
        private int _numTintParticles;
        private int _numTintSprites;

        private float _currentTime;
        private Vector2 _spawnPosition;

        /// <summary>
        /// Animator speed from Awake; TrailOff sets the speed to 0 and OnEntitySpawned puts this
        /// value back.
        /// </summary>
        private float _animatorStartSpeed;

        /// <summary>
        /// Bound once in Awake so every subscribe and unsubscribe reuses one delegate instance
        /// rather than allocating a new method-group delegate each time.
        /// </summary>
        private ProjectileBounceHandler _onProjectileBounced;
        private ProjectileExplodeHandler _onProjectileExploded;
        private PredictedProjectileDamagedHandler _onPredictedProjectileDamaged;

        /// <summary>
        /// Original start and end widths per trail, at the same indices as _trailRenderer; filled
        /// only when _scaleTrail is set, which is the only case in which they are read.
        /// </summary>
        private List<SYBEVAN.Tuples.Tuple<float, float>> _trailStartWidths;

        /// <summary>
        /// Copied from the weapon info on spawn and read through DamageRadius and HitKnockback.
        /// </summary>
        private float _damageRadius;
        private float _hitKnockback;
        /// <summary>
        /// Null when the object has no JetpackDeath component.
        /// </summary>
        private JetpackDeath _jetpackDeath;

        public JetpackDeath JetpackDeath => _jetpackDeath;

        private PawnStuckChangedSignal PawnStuckChangedSignal { get; set; }
        private IVisualEffectService VisualEffectService { get; set; }
        private IVisualDataService VisualDataService { get; set; }
        private IAudioService AudioService { get; set; }
        private INeonService NeonService { get; set; }
        private LocalPawnHitSignal LocalPawnHitSignal { get; set; }
        private ProjectileDestroyedSignal ProjectileDestroyedSignal { get; set; }
        private PredictedProjectileDamagedSignal PredictedProjectileDamagedSignal { get; set; }
        private PostGameTickSignal PostGameTickSignal { get; set; }
        private IArmajetClientService ArmajetClientService { get; set; }

        /// <summary>
        /// _spawnPositionOffset is the gap between the simulated spawn point and the owner's
        /// visible muzzle; _muzzleAdjustedOffset is its current, shrinking value that
        /// MuzzleAdjustedPosition subtracts.
        /// </summary>
        private Vector2D _spawnPositionOffset = Vector2D.Zero;
        private Vector2D _muzzleAdjustedOffset = Vector2D.Zero;
        /// <summary>
        /// Holds the per-tick frames that LateUpdate blends; it is rebuilt on every spawn.
        /// </summary>
        private Interpolator<ProjectileFrame> _interpolator;

        /// <summary>
        /// Selects enemy or friendly tints and is passed to every visual effect.
        /// </summary>
        private bool _isEnemyProjectile;

        /// <summary>
        /// Runs once per instance, not per pooled reuse, so everything that later spawns rely on
        /// (counts, original trail widths, animator speed, delegates) is captured here.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _gameObject = gameObject;

            if (_ribbonTrails != null)
            {
                _numRibbons = _ribbonTrails.Count;
            }
            if (_trailRenderer != null)
            {
                _numTrails = _trailRenderer.Count;

                // The widths must be captured before TrailOff ever overwrites them, otherwise the
                // spawn-time restore would have nothing to go back to.
                if (_scaleTrail)
                {
                    _trailStartWidths = new List<SYBEVAN.Tuples.Tuple<float, float>>();
                    for (int i = 0; i < _numTrails; i++)
                    {
                        TrailRenderer tr = _trailRenderer[i];
                        SYBEVAN.Tuples.Tuple<float, float> widths = new SYBEVAN.Tuples.Tuple<float, float>(tr.startWidth, tr.endWidth);
                        _trailStartWidths.Add(widths);
                    }
                }
            }
            if (_particleSystems != null)
            {
                _numParticles = _particleSystems.Count;
            }
            if (_tintableParticles != null)
            {
                _numTintParticles = _tintableParticles.Count;
            }

            if (_trailAnimator != null)
            {
                _animatorStartSpeed = _trailAnimator.speed;
            }

            if (_tintSprites != null)
            {
                _numTintSprites = _tintSprites.Count;
            }

            _jetpackDeath = GetComponent<JetpackDeath>();

            _onProjectileBounced = OnProjectileBounced;
            _onProjectileExploded = OnProjectileExploded;
            _onPredictedProjectileDamaged = OnPredictedProjectileDamaged;
        }

        /// <summary>
        /// Only stores the services from the container; Initialize reads these properties, so this
        /// call must come first.
        /// </summary>
        public void PullInject(IContainer container)
        {
            PawnStuckChangedSignal = container.Get<PawnStuckChangedSignal>();
            VisualEffectService = container.Get<IVisualEffectService>();
            VisualDataService = container.Get<IVisualDataService>();
            AudioService = container.Get<IAudioService>();
            NeonService = container.Get<INeonService>();
            LocalPawnHitSignal = container.Get<LocalPawnHitSignal>();
            ProjectileDestroyedSignal = container.Get<ProjectileDestroyedSignal>();
            PredictedProjectileDamagedSignal = container.Get<PredictedProjectileDamagedSignal>();
            PostGameTickSignal = container.Get<PostGameTickSignal>();
            ArmajetClientService = container.Get<IArmajetClientService>();
        }

        /// <summary>
        /// Missing services are only logged, and setup continues. The post-tick handler is attached
        /// only when its signal exists, and Dispose detaches it the same way.
        /// </summary>
        public void Initialize()
        {
            if (PawnStuckChangedSignal == null)
            {
                LogError("Pawn stuck signal not found! GameObject: {0}", name);
            }
            
            if (VisualDataService == null)
            {
                LogError("Visual data service not found! GameObject: {0}", name);
            }

            if (VisualEffectService == null)
            {
                LogError("Visual effect service not found! GameObject: {0}", name);
            }

            if (AudioService == null)
            {
                LogError("Audio service not found! GameObject: {0}", name);
            }
            
            if (LocalPawnHitSignal == null)
            {
                LogError("Local player hit signal not found! GameObject: {0}", name);
            }

            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event += PostGameTick;
            }
        }

        public void Dispose()
        {
            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event -= PostGameTick;
            }
        }

        /// <summary>
        /// Runs after each simulation tick. It shrinks the muzzle offset as a function of the
        /// entity's Lifetime and then appends a frame holding the adjusted position and the
        /// velocity, which LateUpdate interpolates.
        /// </summary>
        private void PostGameTick(float dt)
        {
            if (_entity != null)
            {
                // Once the offset reaches zero, or when none was set at spawn, the lerp is
                // skipped.
                if (_muzzleAdjustedOffset.SquareMagnitude > 0)
                {
                    // Lerps from the original spawn offset rather than the current one, so the
                    // result depends only on Lifetime; e.g. Lifetime 0.05 gives t1 0.25 and an
                    // offset three quarters of the original, and Lifetime 0.3 clamps t1 to 1 and
                    // gives zero.
                    float t1 = Math.Min(_entity.Lifetime / SpawnOffsetLerpTime, 1);
                    _muzzleAdjustedOffset = Vector2D.Lerp(_spawnPositionOffset, Vector2D.Zero, t1);
                }

                _interpolator.AppendFrame(new ProjectileFrame
                {
                    Pos = MuzzleAdjustedPosition,
                    Velocity = _entity.Velocity
                });
            }
        }

        /// <summary>
        /// Frame-rate side of the interpolation: it places the transform between buffered tick
        /// frames and, for the first frame after spawn, makes the projectile visible.
        /// </summary>
        public void LateUpdate()
        {
            if (_entity != null && _transform != null)
            {
                ProjectileFrame frame = _interpolator.Interpolate();
                _cachedVector3.x = frame.Pos.X;
                _cachedVector3.y = frame.Pos.Y;
                _transform.position = _cachedVector3;

                // Below the squared-speed threshold the previous rotation is kept, so a near-zero
                // velocity does not snap the orientation.
                if (frame.Velocity.SquareMagnitude >= MinVelocity)
                {
                    _cachedVector2.x = frame.Velocity.X;
                    _cachedVector2.y = frame.Velocity.Y;
                    float angle = MathUtility.GetAngle(_cachedVector2);
                    // Adds π (half a turn) before conversion, so the transform faces opposite to
                    // the angle GetAngle returns; an angle of 0 gives 180 degrees.
                    float angleDegrees = MathUtility.ToDegrees(angle + (float)Math.PI);
                    _transform.localRotation = Quaternion.Euler(0, 0, angleDegrees);
                }

                // OnEntitySpawned hides the renderer, so the body first appears here, after the
                // transform has been placed from an interpolated frame; this check also turns
                // emission back on if it was off.
                if (_entity.Exploded == false)
                {
                    if (_projectileRenderer != null && _projectileRenderer.enabled == false ||
                        _projectileParticleSystem != null && _projectileParticleSystem.emission.enabled == false)
                    {
                        EnableProjectile();
                    }
                }
            }
        }

        /// <summary>
        /// Calls Release first so entity events, the stuck signal and audio are all dealt with
        /// before the references are dropped.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Release();

            if (_trailStartWidths != null)
            {
                _trailStartWidths.Clear();
            }

            _entity = null;
            _visualData = null;
            VisualEffectService = null;
            PawnStuckChangedSignal = null;
            LocalPawnHitSignal = null;

            _gameObject = null;
            _trailStartWidths = null;
        }

        /// <summary>
        /// Pool creation hook; spawn setup happens in OnEntitySpawned instead.
        /// </summary>
        public void Create()
        {
        }

        /// <summary>
        /// Returns the facade to an idle state. It unbinds the entity, clears any stick, and hides
        /// the body. If the object is still active in the hierarchy, the trails fade through
        /// TrailOff; otherwise the reset happens at once, because Unity cannot start a coroutine on
        /// an inactive object. It also stops the moving audio.
        /// </summary>
        public void Release()
        {
            if (_entity != null)
            {
                NeonService.UnregisterFacade(_entity);
                _entity.OnClientProjectileBounced -= _onProjectileBounced;
                _entity.OnClientProjectileExploded -= _onProjectileExploded;
                _entity.OnClientPredictedProjectileDamaged -= _onPredictedProjectileDamaged;
            }
            // Tells listeners that the victim's player ID is no longer stuck, matching the true
            // that OnSnapshotReceived fired.
            if (_stuckVictim != null && _stuckVictim.Owner != null)
            {
                PawnStuckChangedSignal.Fire(this, (int)_stuckVictim.Owner.PlayerID, false);
            }
            _stuckVictim = null;

            _entity = null;

            // The body and particle emission go off immediately, while trails left in the scene
            // stay visible for TrailOff.
            DisableProjectile();

            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(TrailOff());
            }
            else
            {
                gameObject.SetActive(false);
                _transform.position = Vector3.zero;
                _transform.rotation = Quaternion.identity;
                ClearTrails();
                _active = false;
            }

            if (_playingAudioID != -1)
                AudioService.Stop(_playingAudioID);

            _playingAudioID = -1;

            _gotStuck = false;
            _spawnPositionOffset = Vector2D.Zero;
        }

        /// <summary>
        /// Sets sorting layers on the body (Projectiles) and on ribbons, trails and particle
        /// systems (ProjectileTrails). Orders come from UpdateRendererSort, so all renderers
        /// sharing a shader name also share an order across every facade that uses the same map and
        /// counter.
        /// </summary>
        public void UpdateSortingOrder(Dictionary<string, int> map, ref int orderInLayer)
        {
            if (_projectileRenderer != null && _projectileRenderer.sharedMaterial != null)
            {
                var sharedMat = _projectileRenderer.sharedMaterial;
                _projectileRenderer.sortingLayerID = SortingLayerNames.Projectiles;
                UpdateRendererSort(map, ref orderInLayer, _projectileRenderer, sharedMat);
            }
            if( _projectileParticleSystem != null)
            {
                var sharedMat = _projectileParticleSystem.gameObject.GetComponent<ParticleSystemRenderer>().sharedMaterial;
                _projectileParticleSystem.gameObject.GetComponent<ParticleSystemRenderer>().sortingLayerID = SortingLayerNames.Projectiles;
                UpdateRendererSort(map, ref orderInLayer, _projectileParticleSystem.gameObject.GetComponent<ParticleSystemRenderer>(), sharedMat);
            }

            if (_ribbonTrails != null && _numRibbons > 0)
            {
                for (int i = 0; i < _numRibbons; i++)
                {
                    RibbonTrial ribbon = _ribbonTrails[i];
                    Renderer ribbonRenderer = ribbon.GetComponent<Renderer>();
                    var sharedMat = ribbonRenderer.sharedMaterial;
                    ribbonRenderer.sortingLayerID = SortingLayerNames.ProjectileTrails;
                    UpdateRendererSort(map, ref orderInLayer, ribbonRenderer, sharedMat);
                }
            }

            if (_trailRenderer != null && _numTrails > 0)
            {
                for (int i = 0; i < _numTrails; i++)
                {
                    TrailRenderer trail = _trailRenderer[i];
                    Renderer trailRenderer = trail.GetComponent<Renderer>();
                    var sharedMat = trailRenderer.sharedMaterial;
                    trailRenderer.sortingLayerID = SortingLayerNames.ProjectileTrails;
                    UpdateRendererSort(map, ref orderInLayer, trailRenderer, sharedMat);
                }
            }

            if (_particleSystems != null && _numParticles > 0)
            {
                for (int i = 0; i < _numParticles; i++)
                {
                    var pSys = _particleSystems[i];
                    var psRenderer = pSys.gameObject.GetComponent<ParticleSystemRenderer>();
                    var sharedMat = psRenderer.sharedMaterial;
                    psRenderer.sortingLayerID = SortingLayerNames.ProjectileTrails;
                    UpdateRendererSort(map, ref orderInLayer, psRenderer, sharedMat);
                }
            }
        }

        /// <summary>
        /// Looks up the shader name in map; a known name reuses its order, and a new name takes the
        /// next value of orderInLayer. With an empty map and orderInLayer 5, shader "A" gets 6, a
        /// second "A" also gets 6, and "B" then gets 7. Any null input is logged, and the renderer
        /// is left unchanged.
        /// </summary>
        private void UpdateRendererSort(Dictionary<string, int> map, ref int orderInLayer, Renderer renderer, Material sharedMaterial)
        {
            var index = 0;

            if (sharedMaterial == null)
            {
                _logger.LogError("sharedMaterial is null.");
            }
            else if (sharedMaterial.shader == null)
            {
                _logger.LogError("shader is null.");
            }

            if (map == null)
            {
                _logger.LogError("map is null.");
            }

            if (renderer == null)
            {
                _logger.LogError("renderer is null.");
            }

            if (renderer == null || map == null || sharedMaterial == null || sharedMaterial.shader == null)
                return;

            var key = sharedMaterial.shader.name;
            if (map.TryGetValue(key, out index))
            {
                renderer.sortingOrder = index;
            }
            else
            {
                renderer.sortingOrder = ++orderInLayer;
                map.Add(key, orderInLayer);
            }
        }

        /// <summary>
        /// If the entity is already exploded on arrival, it is released at once. Otherwise the
        /// visual state is built from scratch for this use of the pooled object, and the renderer
        /// stays hidden until LateUpdate.
        /// </summary>
        public void OnEntitySpawned()
        {
            if (_entity.Exploded)
            {
                Release();
            }
            else
            {
                _spawnPositionOffset = Vector2D.Zero;

                // The muzzle correction applies only to direct shots from a character whose player
                // and pawn facade the client can find; fragments and other sources start with a
                // zero offset.
                if (_entity.FiredByCharacter && _entity.IsFragment == false)
                {
                    BasePlayerController owner = ArmajetClientService.GetPlayer(_entity.Owner.PlayerID);
                    CharacterEntity character = owner?.ControlledEntity as CharacterEntity;
                    if (character != null)
                    {
                        Source.Game.Objects.Pawns.Client.PawnFacade playerGO = ArmajetClientService.GetPlayerFacade(_entity.Owner.PlayerID);
                        if (playerGO != null)
                        {
                            Vector2D offset = character.GetShootOffset(_entity.WeaponInfo, _entity.Angle);
                            Vector2D supposedPos = new Vector2D(playerGO.Position.x, playerGO.Position.y) + offset;
                            // Offset from the visible muzzle to the simulated spawn; e.g. entity
                            // at (10,5), pawn at (9,5) and shoot offset (0.5,0) give supposedPos
                            // (9.5,5) and offset (0.5,0), so the projectile is drawn from (9.5,5)
                            // and slides to its true path.
                            _spawnPositionOffset = _entity.Position - supposedPos;
                        }
                    }
                }

                _muzzleAdjustedOffset = _spawnPositionOffset;
                // A new interpolator per spawn keeps frames from the object's previous use out of
                // the blend.
                _interpolator = new Interpolator<ProjectileFrame>(ArmajetClientService.Timestep);
                _interpolator.Init(new ProjectileFrame
                {
                    Pos = MuzzleAdjustedPosition,
                    Velocity = _entity.Velocity
                });

                _spawnPosition.x = MuzzleAdjustedPosition.X;
                _spawnPosition.y = MuzzleAdjustedPosition.Y;
                _transform.position = _spawnPosition;
                // Initial orientation from the entity's Angle minus 90; LateUpdate takes over from
                // velocity once frames arrive.
                _transform.localRotation = Quaternion.Euler(0, 0, _entity.Angle - 90);

                _damageRadius = _entity.WeaponInfo.DamageRadius;
                _hitKnockback = _entity.WeaponInfo.HitKnockback;
                
                // With no local player or no team the match counts as free-for-all, and only Team2
                // projectiles are tinted as enemy; in team modes, anything not on the local team
                // is enemy.
                GameTeam localTeam = ArmajetClientService.LocalPlayer?.Team ?? GameTeam.None;
                bool isFreeForAll = localTeam == GameTeam.None;
                if (isFreeForAll)
                {
                    _isEnemyProjectile = _entity.Owner.CompareTeam(GameTeam.Team2);
                }
                else
                {
                    _isEnemyProjectile = !_entity.Owner.CompareTeam(localTeam);
                }
                _visualData = VisualDataService.GetProjectile(_entity.VisualID);

                // Starts the moving loop only if none is playing; the returned ID is what Release
                // and Explode use to stop it.
                if (_visualData != null && _visualData.MovingAudio != null && _playingAudioID == -1)
                    _playingAudioID = AudioService.Play(_visualData.MovingAudio, _transform, _isOwner);

                _active = true;
                _gameObject.SetActive(true);
                // Clears points and particles left from the previous use, so no streak is drawn
                // from the old position.
                ClearTrails();
                if (_trailAnimator != null)
                {
                    _trailAnimator.speed = _animatorStartSpeed;
                }
                // Undoes the width shrink that TrailOff applied on the previous release.
                if (_scaleTrail)
                {
                    for (int i = 0; i < _numTrails; i++)
                    {
                        SYBEVAN.Tuples.Tuple<float, float> widths = _trailStartWidths[i];
                        TrailRenderer tr = _trailRenderer[i];
                        tr.startWidth = widths.First;
                        tr.endWidth = widths.Second;
                    }
                }
                if (_projectileRenderer != null)
                {
                    _projectileRenderer.enabled = false;
                }
                if (_ribbonTrails != null && _numRibbons > 0)
                {
                    for (int i = 0; i < _numRibbons; i++)
                    {
                        RibbonTrial ribbon = _ribbonTrails[i];
                        ribbon.UpdateTrailColor(_isEnemyProjectile ? _enemyColor : _friendlyColor);
                    }
                }
                if (_trailRenderer != null && _numTrails > 0)
                {
                    for (int i = 0; i < _numTrails; i++)
                    {
                        TrailRenderer tr = _trailRenderer[i];
                        tr.startColor = _isEnemyProjectile ? _enemyColor : _friendlyColor;
                        tr.endColor = _isEnemyProjectile ? _enemyColorLast : _friendlyColorLast;
                    }
                }
                if (_tintableParticles != null && _numTintParticles > 0)
                {
                    for (int i = 0; i < _numTintParticles; i++)
                    {
                        ParticleSystem ps = _tintableParticles[i];
                        var main = ps.main;
                        main.startColor = _isEnemyProjectile ? _enemyColor : _friendlyColor;
                    }
                }
                if (_tintSprites != null && _numTintSprites > 0)
                {
                    for (int i = 0; i < _numTintSprites; i++)
                    {
                        SpriteRenderer sr = _tintSprites[i];
                        sr.color = _isEnemyProjectile ? _enemyColor : _friendlyColor;
                    }
                }
            }
        }

        /// <summary>
        /// Releases if the entity is gone or has exploded; otherwise it snaps the transform to the
        /// adjusted position and angle and restarts moving audio only when none is playing.
        /// </summary>
        public void OnPostReassignedProjectile()
        {
            if (_entity == null || _entity.Exploded)
            {
                Release();
            }
            else
            {
                _spawnPosition.x = MuzzleAdjustedPosition.X;
                _spawnPosition.y = MuzzleAdjustedPosition.Y;
                _transform.position = _spawnPosition;
                _transform.localRotation = Quaternion.Euler(0, 0, _entity.Angle - 90);
                
                if (_visualData != null && _visualData.MovingAudio != null && _playingAudioID == -1)
                    _playingAudioID = AudioService.Play(_visualData.MovingAudio, _transform, _isOwner);
            }
        }

        public void OnEntityDespawned()
        {
            Release();
        }

        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
            
        }

        /// <summary>
        /// Acts on the first snapshot showing the projectile stuck in a character. _gotStuck is set
        /// before the filter, so a stick that is filtered out is never rechecked. The effect and
        /// signal fire only when the stick does not join a teammate's projectile to a different
        /// player and either the shooter or the victim is local; e.g. a local self-stick or a stick
        /// in an enemy passes, while a teammate's stick does not.
        /// </summary>
        public void OnSnapshotReceived()
        {
            if (!_gotStuck && _entity != null && _entity.StuckEntity != null && _entity.StuckEntity is CharacterEntity)
            {
                _gotStuck = true;
                CharacterEntity entity = _entity.StuckEntity as CharacterEntity;
                // True when the victim is the local player; this chooses the local-player stuck
                // effect.
                bool wasOwner = entity.IsOwner;
                bool isDifferentOwner = _entity.Owner != entity.Owner && _entity.Owner.CompareTeam(entity.Owner);
                bool anyLocal = entity.IsOwner || _entity.Owner.IsOwner;
                if (isDifferentOwner == false && anyLocal)
                {
                    PlayStuckEffect(wasOwner);

                    PawnStuckChangedSignal.Fire(this, (int)entity.Owner.PlayerID, true);
                    _stuckVictim = entity;
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the previous entity before binding the new one, so a pooled facade
        /// never reacts to two entities. _isOwner changes only when the new entity has an Owner.
        /// </summary>
        public void SetEntity(INetworkedEntity entity)
        {
            if (_entity != null)
            {
                _entity.OnClientProjectileBounced -= _onProjectileBounced;
                _entity.OnClientProjectileExploded -= _onProjectileExploded;
                _entity.OnClientPredictedProjectileDamaged -= _onPredictedProjectileDamaged;
            }
            _entity = entity as ProjectileEntity;
            if (_entity != null)
            {
                _entity.OnClientProjectileBounced += _onProjectileBounced;
                _entity.OnClientProjectileExploded += _onProjectileExploded;
                _entity.OnClientPredictedProjectileDamaged += _onPredictedProjectileDamaged;

                if (_entity.Owner != null)
                {
                    _isOwner = _entity.Owner.IsOwner;
                }
                else
                {
                    Logger.LogError($"{nameof(_entity.Owner)} is null");
                }
            }
            else
            {
                Logger.LogError($"{nameof(_entity)} is null");
            }
        }

        /// <summary>
        /// Exact type match, so subclasses of ProjectileEntity are not accepted.
        /// </summary>
        public bool SupportsEntityType(Type entityType)
        {
            return entityType == typeof(ProjectileEntity);
        }

        /// <summary>
        /// Moves the transform to the hit point before exploding, so the effects appear there, and
        /// orients them with the given normal as HitDamageable.
        /// </summary>
        internal void PlayerHit(Vector2D pos, Vector2D normal)
        {
            _cachedVector3.x = pos.X;
            _cachedVector3.y = pos.Y;
            _cachedVector2.x = normal.X;
            _cachedVector2.y = normal.Y;
            _transform.position = _cachedVector3;
            Explode(ProjectileExplodeCause.HitDamageable, _cachedVector2);
        }

        internal float DamageRadius => _damageRadius;
        internal float HitKnockback => _hitKnockback;

        public bool Active => _active;
        /// <summary>
        /// -1 marks that no moving audio is playing.
        /// </summary>
        int _playingAudioID = -1;

        /// <summary>
        /// Stops the audio and fires the destroyed signal. It then plays the effects for the cause
        /// and raises the exploded event before releasing. With no visual data, the effects are
        /// skipped but the signal, event and Release still happen.
        /// </summary>
        private void Explode(ProjectileExplodeCause cause, Vector2 hitNormal)
        {
            if (_playingAudioID != -1)
                AudioService.Stop(_playingAudioID);

            _playingAudioID = -1;

            ProjectileDestroyedSignal.Fire(this);
            
            if (_visualData != null)
            {
                // Turns the effect's up axis onto the hit normal; a normal of (0,1) gives the
                // identity rotation.
                Quaternion hitRotation = Quaternion.FromToRotation(Vector3.up, hitNormal);
                Vector3 pos = _transform.position;
                switch (cause)
                {
                    case ProjectileExplodeCause.HitStaticGeo:
                        VisualEffectService.Play(_visualData.Decal, pos, hitRotation, _isOwner, _isEnemyProjectile);
                        VisualEffectService.Play(_visualData.CollisionExplosion, pos, hitRotation, _isOwner, _isEnemyProjectile);
                        break;
                    case ProjectileExplodeCause.HitDamageable:
                    case ProjectileExplodeCause.StickyExploded:
                        VisualEffectService.Play(_visualData.CollisionExplosion, pos, hitRotation, _isOwner, _isEnemyProjectile);
                        break;
                    case ProjectileExplodeCause.Expired:
                        // A mid-air expiry has no surface normal, so it uses the projectile's
                        // current rotation.
                        VisualEffectService.Play(_visualData.MidAirExplosion, pos, _transform.rotation, _isOwner, _isEnemyProjectile);
                        break;
                    case ProjectileExplodeCause.Despawn:
                        break;
                    default:
                        _logger.LogError("Unsupported ProjectileExplodeCause: " + cause);
                        break;
                }
            }

            if (ProjectileFacadeExplodedEvent != null)
                ProjectileFacadeExplodedEvent.Invoke(this);
            
            Release();
        }

        private void PlayBounceEffect(Vector2 bounceNormal)
        {
            Quaternion bounceRotation = Quaternion.FromToRotation(Vector3.up, bounceNormal);
            if (_visualData != null && _visualData.Bounce != null)
            {
                VisualEffectService.Play(_visualData.Bounce, _transform.position, bounceRotation, _isOwner, _isEnemyProjectile);
            }
        }

        /// <summary>
        /// Prefers the local-player variant when the victim is local and that variant exists;
        /// otherwise it falls back to the general stuck effect if one is set.
        /// </summary>
        private void PlayStuckEffect(bool islocalPlayer)
        {
            if (islocalPlayer && _visualData.StuckEffectLocalPlayer != null)
            {
                VisualEffectService.Play(_visualData.StuckEffectLocalPlayer, _transform.position, _transform.rotation, _isOwner, _isEnemyProjectile);
            }
            else if (_visualData.StuckEffect != null)
            {
                VisualEffectService.Play(_visualData.StuckEffect, _transform.position, _transform.rotation, _isOwner, _isEnemyProjectile);
            }
        }

        /// <summary>
        /// Erases ribbon points, trail points and particles at once; used on spawn and at the end
        /// of TrailOff.
        /// </summary>
        private void ClearTrails()
        {
            if (_ribbonTrails != null && _numRibbons > 0)
            {
                for (int i = 0; i < _numRibbons; i++)
                {
                    RibbonTrial ribbonTrial = _ribbonTrails[i];
                    ribbonTrial.Clear();
                }
            }

            if (_trailRenderer != null && _numTrails > 0)
            {
                for (int i = 0; i < _numTrails; i++)
                {
                    TrailRenderer renderer = _trailRenderer[i];
                    renderer.Clear();
                }
            }

            if (_particleSystems != null && _numParticles > 0)
            {
                for (int i = 0; i < _numParticles; i++)
                {
                    ParticleSystem system = _particleSystems[i];
                    system.Clear();
                }
            }
        }

        /// <summary>
        /// Freezes the trail animator and thins scaled trails, then waits until the accumulated
        /// frame time exceeds _timeTilDespawn. At 60 fps and 0.25 seconds this takes about 16
        /// frames, and it always takes at least one. Then it resets the transform, clears the
        /// trails and deactivates the object.
        /// </summary>
        private IEnumerator TrailOff()
        {
            _currentTime = 0;
            if (_trailAnimator != null)
            {
                _trailAnimator.speed = 0;
            }
            if (_scaleTrail)
            {
                for (int i = 0; i < _numTrails; i++)
                {
                    TrailRenderer tr = _trailRenderer[i];
                    tr.startWidth = DespawnTrailWidth;
                    tr.endWidth = DespawnTrailWidth;
                }
            }
            while (_currentTime <= _timeTilDespawn)
            {
                yield return null;
                _currentTime += Time.deltaTime;
            }

            _transform.localPosition = Vector3.zero;
            _transform.localRotation = Quaternion.identity;
            ClearTrails();
            _gameObject.SetActive(false);
            _active = false;
        }

        /// <summary>
        /// Shows the body and turns on emission for the main and extra particle systems; the
        /// emission module is a handle whose setter acts on the system, so no write-back is needed.
        /// </summary>
        public void EnableProjectile()
        {
            if (_projectileRenderer != null)
            {
                _projectileRenderer.enabled = true;
            }
            if (_projectileParticleSystem != null)
            {
                ParticleSystem.EmissionModule emissionModule = _projectileParticleSystem.emission;
                if (emissionModule.enabled == false)
                {
                    emissionModule.enabled = true;
                }
            }
            if (_particleSystems != null && _numParticles > 0)
            {
                for (int i = 0; i < _numParticles; i++)
                {
                    ParticleSystem.EmissionModule particleEm = _particleSystems[i].emission;
                    particleEm.enabled = true;
                }
            }
        }

        /// <summary>
        /// Counterpart of EnableProjectile; trails are not touched here, so existing ones stay
        /// visible.
        /// </summary>
        public void DisableProjectile()
        {
            if (_projectileRenderer != null)
            {
                _projectileRenderer.enabled = false;
            }
            if (_projectileParticleSystem != null)
            {
                ParticleSystem.EmissionModule emissionModule = _projectileParticleSystem.emission;
                emissionModule.enabled = false;
            }
            if (_particleSystems != null && _numParticles > 0)
            {
                for (int i = 0; i < _numParticles; i++)
                {
                    ParticleSystem.EmissionModule particleEm = _particleSystems[i].emission;
                    particleEm.enabled = false;
                }
            }
        }

        /// <summary>
        /// Sample that the interpolator blends; Lerp mixes position and velocity linearly, so t 0
        /// gives lhs and t 1 gives rhs.
        /// </summary>
        private struct ProjectileFrame : IInterpolator<ProjectileFrame>
        {
            public Vector2D Pos;
            public Vector2D Velocity;

            public ProjectileFrame Lerp(ref ProjectileFrame lhs, ref ProjectileFrame rhs, ref float t)
            {
                return new ProjectileFrame
                {
                    Pos = Vector2D.Lerp(lhs.Pos, rhs.Pos, t),
                    Velocity = Vector2D.Lerp(lhs.Velocity, rhs.Velocity, t)
                };
            }
        }

        #region Network Callbacks

        /// <summary>
        /// Converts the network normal to a Unity vector for the bounce effect.
        /// </summary>
        private void OnProjectileBounced(Vector2D bounceNormal)
        {
            _cachedVector2.x = bounceNormal.X;
            _cachedVector2.y = bounceNormal.Y;
            PlayBounceEffect(_cachedVector2);
        }

        /// <summary>
        /// Ignored when no entity is bound. The effect position comes from the muzzle-adjusted
        /// simulation position rather than from the interpolated transform.
        /// </summary>
        private void OnProjectileExploded(ProjectileExplodeCause cause, Vector2D hitNormal)
        {
            if (_entity != null)
            {
                _cachedVector3.x = MuzzleAdjustedPosition.X;
                _cachedVector3.y = MuzzleAdjustedPosition.Y;

                // Sometimes projectiles can be released before hitting their first post game tick
                // in that case the pos isn't set but rotation is,
                // so it ends up at 0,0, but with the right angle
                if (_transform != null)
                    _transform.position = _cachedVector3;

                _cachedVector2.x = hitNormal.X;
                _cachedVector2.y = hitNormal.Y;
                Explode(cause, _cachedVector2);
            }
        }

        /// <summary>
        /// Passes the predicted hit straight through to the signal; the facade keeps no state of
        /// its own for it.
        /// </summary>
        private void OnPredictedProjectileDamaged(Vector2D hitOffset, IDamageable victim, BasePlayerController instigator)
        {
            PredictedProjectileDamagedSignal.Fire(hitOffset, victim, instigator);
        }

        /// <summary>
        /// Simulated position shifted toward the visible muzzle; right after spawn it equals the
        /// computed muzzle point, and once the offset reaches zero it is the entity position
        /// itself. It needs a bound entity.
        /// </summary>
        private Vector2D MuzzleAdjustedPosition => _entity.Position - _muzzleAdjustedOffset;

        #endregion

    }
}
