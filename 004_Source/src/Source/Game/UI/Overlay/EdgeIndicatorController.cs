/*
 * Draws edge-of-screen indicators on the overlay for other players and pickups whose projected
 * positions lie outside the canvas rectangle. Spawn and despawn signals fill the tracked player
 * and pickup lists and record the locally owned character. Each Tick walks those lists and, per
 * target, gets or spawns one pooled indicator, styles it, and pins it to the canvas border along
 * the target's direction. Targets that no longer qualify lose their indicator. Kill, damage and
 * bounty signals restyle existing indicators or change which player counts as the bounty target.
 * Initialize must run before Tick to register the handlers, and Dispose unregisters them and drops
 * all state.
 */
#region

using System;
using System.Collections.Generic;
using Neon.Core.Entities;
using NorviRio.Core;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;
using Source.Core.NeonService;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Game.Cameras;
using Source.Game.Objects.Pawns.Client;
using UnityEngine;
using UnityEngine.UI;
using MathUtility = Source.Core.Util.MathUtility;
using Object = UnityEngine.Object;

#endregion

namespace Source.Game.UI.Overlay
{
    public sealed class EdgeIndicatorController : IEdgeIndicatorController, IInitialize
    {
        private const string DeviceIndicatorNamePrefix = "Indicator";

        #region Fields

        #region InGame

        /// <summary>
        /// Inset, in canvas units, between the canvas edge and the point where an indicator is
        /// pinned; applied on each side by UpdateIndicatorPosition.
        /// </summary>
        private float _indicatorOffset = 1.5f;
        private SYBEVANScreenRect _canvas;
        private ICameraController _cameraController;
        private IArmajetClientService _client;

        private ICoroutine _coroutineService;
        private ISBMLog _logger;
        private IResourceService _resourceService;
        private CustomColors _customColors;
        private PawnKilledSignal _pawnKilledSignal;
        private PostFacadeSpawnedSignal _postEntitySpawnedSignal;
        private EntityDespawnedSignal _entityDespawnedSignal;
        private PawnDamagedSignal _pawnDamagedSignal;

        #endregion

        #region Data Structures

        /// <summary>
        /// Holds at most one indicator per entity. Entries are added only by FindOrCreate and taken
        /// out only by Remove, which also returns the instance to the factory.
        /// </summary>
        private Dictionary<INetworkedEntity, EdgeIndicator> _indicatorMap;
        private List<PickupBase> _pickups;
        private List<CharacterEntity> _players;
        /// <summary>
        /// The character whose IsOwner was true when it spawned. It is kept out of _players, so it
        /// never gets an indicator of its own. Most tracking branches require it to be non-null.
        /// </summary>
        private CharacterEntity _localPlayer;

        #endregion

        #region Factories

        private EdgeIndicatorFactory _edgeIndicatorFactory;

        #endregion

        //Colors
        private Color _teamColor;
        private Color _pickupIndicatorColor;
        private Vector2 _playerIndicatorScale;
        /// <summary>
        /// Scratch vector reused for world positions and for indicator positions. Vector2 is a
        /// struct, so each use passes a copy and reusing it does not change values already
        /// returned.
        /// </summary>
        private Vector2 _cachedVector;

        // Sprites
        private Sprite _deathSprite;
        private Sprite _pointerSprite;
        private Sprite _shieldSprite;
        private Sprite _healthSprite;
        private Sprite _doubleDamageSprite;
        private Sprite _invisibilitySprite;
        private Sprite _bountySprite;

        #endregion

        #region Indicator Settings

        private bool _showTeammates;
        private bool _showDeath;
        private bool _showPickups;
        private bool _showBounty;
        private bool _showBomb;

        #endregion

        #region Bounties

        /// <summary>
        /// PlayerID of the current bounty target, with -1 meaning no target. It is set by
        /// OnBountyAvailable, reset by the completed and lost handlers, and read in TrackPlayers.
        /// </summary>
        private int _bountyTargetID = -1;

        [Inject]
        private BountyAvailableSignal BountyAvailableSignal { get; set; }

        [Inject]
        private BountyCompletedSignal BountyCompletedSignal { get; set; }

        [Inject]
        private BountyLostSignal BountyLostSignal { get; set; }

        #endregion


        /// <summary>
        /// Only stores its arguments and creates empty collections. Signal registration is deferred
        /// to Initialize, and the transform and RectTransform arguments are not kept.
        /// </summary>
        public EdgeIndicatorController(ISBMLog logger,
                                       EdgeIndicatorFactory edgeIndicatorFactory,
                                       ICameraController cameraController,
                                       ICoroutine coroutineService,
                                       IResourceService resourceService,
                                       CustomColors customColors,
                                       PawnKilledSignal pawnKilledSignal,
                                       IArmajetClientService client,
                                       SYBEVANScreenRect sybevanScreenRect,
                                       Transform parent,
                                       RectTransform canvas,
                                       PostFacadeSpawnedSignal postEntitySpawnedSignal,
                                       EntityDespawnedSignal entityDespawnedSignal,
                                       PawnDamagedSignal pawnDamagedSignal,
                                       Sprite deathSprite,
                                       Sprite pointerSprite,
                                       Sprite shieldSprite,
                                       Sprite healthSprite,
                                       Sprite doubleDamageSprite,
                                       Sprite invisibilitySprite,
                                       Sprite bountySprite,
                                       bool showTeammates,
                                       bool showDeath,
                                       bool showPickups,
                                       bool showBounty,
                                       bool showBomb)
        {
            _logger = logger;

            _edgeIndicatorFactory = edgeIndicatorFactory;
            _cameraController = cameraController;
            _coroutineService = coroutineService;
            _resourceService = resourceService;
            _client = client;
            _customColors = customColors;
            _pawnKilledSignal = pawnKilledSignal;

            _postEntitySpawnedSignal = postEntitySpawnedSignal;
            _entityDespawnedSignal = entityDespawnedSignal;
            _pawnDamagedSignal = pawnDamagedSignal;

            _deathSprite = deathSprite;
            _pointerSprite = pointerSprite;
            _shieldSprite = shieldSprite;
            _healthSprite = healthSprite;
            _doubleDamageSprite = doubleDamageSprite;
            _invisibilitySprite = invisibilitySprite;

            _canvas = sybevanScreenRect;
            _bountySprite = bountySprite;

            _showDeath = showDeath;
            _showPickups = showPickups;
            _showBounty = showBounty;
            _showTeammates = showTeammates;
            _showBomb = showBomb;

            _indicatorMap = new Dictionary<INetworkedEntity, EdgeIndicator>();
            _players = new List<CharacterEntity>();
            _pickups = new List<PickupBase>();
        }

        /// <summary>
        /// A missing dependency is logged and does not stop the method, so later steps still run.
        /// Each signal handler is registered only when its signal is non-null, which Dispose
        /// mirrors when unregistering.
        /// </summary>
        public void Initialize()
        {
            if (_edgeIndicatorFactory == null)
            {
                _logger.LogError("edge indicator factory not injected!");
            }

            if (_cameraController == null)
            {
                _logger.LogError("_cameraController not injected!");
            }

            if (_coroutineService == null)
            {
                _logger.LogError("_coroutineService not injected!");
            }

            if (_resourceService == null)
            {
                _logger.LogError("Resource service not initialized!");
            }

            if (_client == null)
            {
                _logger.LogError("_client not injected!");
            }

            if (_canvas == null)
            {
                _logger.LogError("_canvas not injected!");
            }

            if (_client == null)
            {
                _logger.LogError("_client not injected!");
            }

            // Team and pickup colours are only assigned here. If _customColors is missing they
            // stay at default(Color).
            if (_customColors != null)
            {
                _teamColor = _customColors.BlueNames;
                _pickupIndicatorColor = _customColors.Disabled;
            }
            else
            {
                _logger.LogError("_customColors not injected!");
            }

            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.Register(OnPawnKilled);
            }
            else
            {
                _logger.LogError("_pawnKilledSignal not found!");
            }

            if (_postEntitySpawnedSignal != null)
            {
                _postEntitySpawnedSignal.Register(OnEntitySpawned);
            }
            else
            {
                _logger.LogError("_postEntitySpawnedSignal not found!");
            }

            if (_entityDespawnedSignal != null)
            {
                _entityDespawnedSignal.Register(OnEntityDespawned);
            }
            else
            {
                _logger.LogError("_entityDespawnedSignal not found!");
            }

            if (_pawnDamagedSignal != null)
            {
                _pawnDamagedSignal.Register(OnPlayerDamaged);
            }
            else
            {
                _logger.LogError("_playerDamagedSignal not found!");
            }

            // These signals come through property injection. A null one is skipped without
            // logging, so bounty tracking simply never activates.
            if (BountyAvailableSignal != null)
            {
                BountyAvailableSignal.Event += OnBountyAvailable;
            }

            if (BountyCompletedSignal != null)
            {
                BountyCompletedSignal.Event += OnBountyCompleted;
            }

            if (BountyLostSignal != null)
            {
                BountyLostSignal.Event += OnBountyLost;
            }
        }

        /// <summary>
        /// Players are always tracked. Pickups are tracked only when pickup or bomb indicators are
        /// enabled, which leaves any pickup indicators in place while both flags are off.
        /// </summary>
        public void Tick()
        {
            TrackPlayers();

            if (_showPickups || _showBomb)
            {
                TrackPickups();
            }
        }

        /// <summary>
        /// Indicators are dropped from the map without individual despawns, and the factory's Clear
        /// is left to deal with the spawned instances. Handlers are unregistered before the
        /// references are nulled so the matching Register calls can be undone.
        /// </summary>
        public void Dispose()
        {
            if (_indicatorMap != null && _indicatorMap.Count > 0)
            {
                _indicatorMap.Clear();
            }

            _players.Clear();
            _pickups.Clear();

            if (_edgeIndicatorFactory != null)
            {
                _edgeIndicatorFactory.Clear();
            }

            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.UnRegister(OnPawnKilled);
            }

            if (_postEntitySpawnedSignal != null)
            {
                _postEntitySpawnedSignal.UnRegister(OnEntitySpawned);
            }

            if (_entityDespawnedSignal != null)
            {
                _entityDespawnedSignal.UnRegister(OnEntityDespawned);
            }

            if (_pawnDamagedSignal != null)
            {
                _pawnDamagedSignal.UnRegister(OnPlayerDamaged);
            }

            if (BountyAvailableSignal != null)
            {
                BountyAvailableSignal.Event -= OnBountyAvailable;
            }

            if (BountyCompletedSignal != null)
            {
                BountyCompletedSignal.Event -= OnBountyCompleted;
            }


            if (BountyLostSignal != null)
            {
                BountyLostSignal.Event -= OnBountyLost;
            }


            // After this, Tick only skips player tracking because of its null guard. The
            // controller is not meant to be reused.
            _indicatorMap = null;
            _players = null;
            _pickups = null;
            _edgeIndicatorFactory = null;

            _postEntitySpawnedSignal = null;
            _entityDespawnedSignal = null;
            _pawnDamagedSignal = null;
            _logger = null;
            _edgeIndicatorFactory = null;
            _cameraController = null;
            _coroutineService = null;
            _resourceService = null;
            _canvas = null;
            _pointerSprite = null;
            _deathSprite = null;
            _shieldSprite = null;
            _healthSprite = null;
            _doubleDamageSprite = null;
            _invisibilitySprite = null;

            BountyAvailableSignal = null;
            BountyCompletedSignal = null;
            BountyLostSignal = null;
        }

        #region Trackers

        /// <summary>
        /// For each non-local player, at most one branch applies, in priority order: bounty target,
        /// then teammate, then bomb carrier. A player matching none of them has any indicator
        /// removed on that tick.
        /// </summary>
        private void TrackPlayers()
        {
            if (_players != null && _players.Count > 0)
            {
                for (int i = 0; i < _players.Count; i++)
                {
                    var player = _players[i];

                    // The bounty target is marked only while both it and the local player are
                    // alive. Otherwise control falls through to the teammate and bomb checks.
                    if (_showBounty && _localPlayer != null && player.Owner != null && player.Owner.PlayerID == _bountyTargetID && _localPlayer.IsAlive && player.IsAlive)
                    {
                        _cachedVector.x = player.Position.X;
                        _cachedVector.y = player.Position.Y;
                        var playerPosition = GetScreenPosition(_cachedVector);
                        // IsOnScreen returns true when the point lies outside the canvas rect. So
                        // an indicator exists only while the target is beyond the canvas border
                        // and is removed once the target is inside it.
                        if (IsOnScreen(playerPosition))
                        {
                            //add indicator if we need. don't create a new controller.
                            var edgeIndicator = FindOrCreate(player);
                            edgeIndicator.SetRotatingImageColor(_customColors.GreenModStat);
                            edgeIndicator.SetRotatingImage(_pointerSprite);
                            edgeIndicator.ToggleFixedImage(true);
                            edgeIndicator.ToggleRotatingImage(true);
                            edgeIndicator.SetFixedImage(_bountySprite);
                            UpdateIndicatorPosition(edgeIndicator, playerPosition);
                        }
                        else
                        {
                            Remove(player);
                        }
                    }
                    else if (_showTeammates && _localPlayer != null && _localPlayer.Owner != null && player.Owner != null &&
                             (_localPlayer.Owner.Team & player.Owner.Team) != 0)
                    {
                        // A teammate is any player whose Team shares at least one bit with the
                        // local owner's Team.
                        _cachedVector.x = player.Position.X;
                        _cachedVector.y = player.Position.Y;
                        var playerPosition = GetScreenPosition(_cachedVector);
                        if (IsOnScreen(playerPosition))
                        {
                            //add indicator if we need. don't create a new controller.
                            var edgeIndicator = FindOrCreate(player);

                            edgeIndicator.SetRotatingImageColor(_teamColor);
                            edgeIndicator.SetRotatingImage(_pointerSprite);
                            // A dead teammate hides the pointer and shows the fixed image. The
                            // fixed sprite is not set in this branch, so it keeps whatever was
                            // last assigned, such as _deathSprite from
                            // DisplayDeathIndicatorRoutine.
                            edgeIndicator.ToggleRotatingImage(player.IsAlive);
                            edgeIndicator.ToggleFixedImage(!player.IsAlive);
                            UpdateIndicatorPosition(edgeIndicator, playerPosition);
                        }
                        else
                        {
                            Remove(player);
                        }
                    }
                    else if (_showBomb && _localPlayer?.Owner != null && player.IsCarryingBomb)
                    {
                        // Bomb carriers are shown regardless of team, but only when neither of the
                        // earlier branches matched.
                        _cachedVector.x = player.Position.X;
                        _cachedVector.y = player.Position.Y;
                        var playerPosition = GetScreenPosition(_cachedVector);
                        if (IsOnScreen(playerPosition))
                        {
                            //add indicator if we need. don't create a new controller.
                            var edgeIndicator = FindOrCreate(player);
                            // A carrier on the local owner's team is tinted BlueNames; any other
                            // carrier is tinted RedNames.
                            Color color = player.Owner?.Team == _localPlayer.Owner.Team ? _customColors.BlueNames : _customColors.RedNames;
                            edgeIndicator.SetRotatingImageColor(color);
                            edgeIndicator.SetRotatingImage(_pointerSprite);
                            edgeIndicator.ToggleFixedImage(true);
                            edgeIndicator.ToggleRotatingImage(true);
                            edgeIndicator.SetFixedImage(_bountySprite);
                            UpdateIndicatorPosition(edgeIndicator, playerPosition);
                        }
                        else
                        {
                            Remove(player);
                        }
                    }
                    else
                    {
                        // Clears indicators for players that no longer qualify, for example a
                        // bounty that ended or a teammate setting turned off.
                        Remove(player);
                    }
                }
            }
        }

        /// <summary>
        /// Every pickup found outside the canvas rect gets a pointer in _pickupIndicatorColor, with
        /// a fixed icon chosen by the pickup's runtime type.
        /// </summary>
        private void TrackPickups()
        {
            if (_pickups != null && _pickups.Count > 0)
            {
                for (int i = 0; i < _pickups.Count; i++)
                {
                    var pickupBase = _pickups[i];

                    // With bomb indicators on, only BombPickup instances are considered. The
                    // others are skipped without removal, so indicators they already hold stay
                    // until they despawn.
                    if (_showBomb && !(pickupBase is BombPickup))
                    {
                        continue;
                    }

                    if (_localPlayer != null)
                    {
                        //add indicator if we need. don't create a new controller.
                        var edgeIndicator = FindOrCreate(pickupBase);
                        // FindOrCreate runs before the position test. A pickup inside the rect
                        // therefore has its indicator fetched or spawned and then removed in the
                        // same pass.
                        _cachedVector.x = pickupBase.Position.X;
                        _cachedVector.y = pickupBase.Position.Y;
                        var pickupPosition = GetScreenPosition(_cachedVector);
                        if (IsOnScreen(pickupPosition))
                        {
                            edgeIndicator.SetRotatingImage(_pointerSprite);
                            edgeIndicator.SetRotatingImageColor(_pickupIndicatorColor);
                            edgeIndicator.ToggleRotatingImage(true);
                            edgeIndicator.ToggleFixedImage(true);

                            // Type checks run in order, and the first match wins. An unlisted type
                            // logs an error and leaves sprite null, which is still passed to
                            // SetFixedImage.
                            Sprite sprite = null;
                            if (pickupBase is ShieldPickup)
                            {
                                sprite = _shieldSprite;
                            }
                            else if (pickupBase is HealthPickup)
                            {
                                sprite = _healthSprite;
                            }
                            else if (pickupBase is PerkChargePickup)
                            {
                                sprite = _healthSprite;
                            }
                            else if (pickupBase is InvisibilityPickup || pickupBase is BombPickup)
                            {
                                sprite = _invisibilitySprite;
                            }
                            else if (pickupBase is DoubleDamagePickup)
                            {
                                sprite = _doubleDamageSprite;
                            }
                            else
                            {
                                _logger.LogError("Unsupoorted pickup type: " + pickupBase.GetType());
                            }

                            edgeIndicator.SetFixedImage(sprite);
                            UpdateIndicatorPosition(edgeIndicator, pickupPosition);
                        }
                        else
                        {
                            Remove(pickupBase);
                        }
                    }
                    else
                    {
                        Remove(pickupBase);
                    }
                }
            }
        }

        #endregion

        #region Indicator Helpers

        /// <summary>
        /// Returns null when no factory is set, so callers get a null indicator rather than an
        /// exception.
        /// </summary>
        private EdgeIndicator CreateEdgeIndicator()
        {
            var instance = (EdgeIndicator)null;
            if (_edgeIndicatorFactory != null)
            {
                instance = _edgeIndicatorFactory.Spawn();
            }

            return instance;
        }

        #region Find/Remove

        /// <summary>
        /// Reuses the mapped indicator when one exists. A missing or null entry is replaced by a
        /// newly spawned one, which is stored only if the spawn succeeded.
        /// </summary>
        private EdgeIndicator FindOrCreate(INetworkedEntity facade)
        {
            EdgeIndicator instance = null;
            if (_indicatorMap != null && _indicatorMap.ContainsKey(facade))
            {
                instance = _indicatorMap[facade];
            }

            if (instance == null)
            {
                instance = CreateEdgeIndicator();
                if (instance != null)
                {
                    _indicatorMap[facade] = instance;
                }
            }

            return instance;
        }

        /// <summary>
        /// Does nothing for entities that have no indicator, so it is safe to call on every tick
        /// for non-qualifying targets.
        /// </summary>
        private void Remove(INetworkedEntity facade)
        {
            if (_indicatorMap.ContainsKey(facade))
            {
                var instance = _indicatorMap[facade];
                _indicatorMap.Remove(facade);
                if (_edgeIndicatorFactory != null)
                {
                    _edgeIndicatorFactory.Despawn(instance);
                }
            }
        }

        #endregion

        #region Position Helpers

        /// <summary>
        /// Delegates the projection to the screen-rect helper using the current camera. The result
        /// is compared against the same rect's bounds in IsOnScreen.
        /// </summary>
        private Vector2 GetScreenPosition(Vector2 currentTargetPosition)
        {
            return _canvas.GetScreenPosition(currentTargetPosition, _cameraController.Camera);
        }

        /// <summary>
        /// Returns false when no camera controller is set, so no indicator is created or kept.
        /// Otherwise returns true when the point crosses any of the four edges of the rect.
        /// </summary>
        private bool IsOnScreen(Vector2 screenPosition)
        {
            if (_cameraController == null)
            {
                return false;
            }

            var rect = _canvas;
            return screenPosition.x > rect.xMax || screenPosition.x < rect.xMin || screenPosition.y > rect.yMax || screenPosition.y < rect.yMin;
        }

        /// <summary>
        /// Intersects the ray from the origin toward the target with the inset canvas border. It
        /// tries the left or right edge first, then the top or bottom edge if the first hit falls
        /// outside the vertical range.
        /// </summary>
        private void UpdateIndicatorPosition(EdgeIndicator instance, Vector2 screenPosition)
        {
            if (_cameraController == null || ReferenceEquals(instance, null))
            {
                return;
            }

            var rect = _canvas;
            // The angle is measured from the origin of the screen position, and x > 0 below is
            // taken as the right-hand side. With the usual atan2 and tan, Tan(rotation) equals y /
            // x.
            var rotation = MathUtility.Atan2(screenPosition.y, screenPosition.x);
            var indicatorPosX = 0f;
            var indicatorPosY = 0f;

            //determine if the object is to the right or left of the screen 
            if (screenPosition.x > 0f)
            {
                // Example: xMax 10 and target (20, 4) give x = 8.5 and slope 0.2, so y = 1.7. A
                // target at (-20, 4) with xMin -10 gives x = -8.5 and slope -0.2, so y = 1.7 as
                // well.
                indicatorPosX = rect.xMax - _indicatorOffset;
                indicatorPosY = indicatorPosX * MathUtility.Tan(rotation);
            }
            else
            {
                indicatorPosX = rect.xMin + _indicatorOffset;
                indicatorPosY = indicatorPosX * MathUtility.Tan(rotation);
            }

            // keep the indicator within the screen bounds so it's always visible
            if (indicatorPosY > rect.yMax - _indicatorOffset)
            {
                // Example: with yMax 5 and target (4, 20), the side edge gives y = 8.5 × 5 = 42.5,
                // which exceeds 3.5. The point is moved to y = 3.5 and x = 3.5 / 5 = 0.7 on the
                // top edge.
                indicatorPosY = rect.yMax - _indicatorOffset;
                indicatorPosX = indicatorPosY / MathUtility.Tan(rotation);
            }
            else if (indicatorPosY < rect.yMin + _indicatorOffset)
            {
                indicatorPosY = rect.yMin + _indicatorOffset;
                indicatorPosX = indicatorPosY / MathUtility.Tan(rotation);
            }

            // The indicator also receives the raw angle, which it can use to turn its rotating
            // image toward the target.
            _cachedVector.x = indicatorPosX;
            _cachedVector.y = indicatorPosY;
            instance.UpdateIndicator(_cachedVector, rotation);
        }

        #endregion

        #endregion

        #region Death

        /// <summary>
        /// Only restyles an indicator that already exists, meaning the victim was off-rect and
        /// tracked. A victim without an indicator shows nothing. The indicator is faded rather than
        /// removed here.
        /// </summary>
        private void DisplayDeathIndicatorRoutine(CharacterEntity entity)
        {
            if (_indicatorMap.ContainsKey(entity))
            {
                var edgeIndicator = _indicatorMap[entity];
                if (edgeIndicator != null && _deathSprite != null)
                {
                    edgeIndicator.SetFixedImage(_deathSprite);
                    edgeIndicator.ToggleFixedImage(true);
                    edgeIndicator.ToggleRotatingImage(false);
                    edgeIndicator.FadeOut();
                }
            }
        }

        #endregion

        #region Event Invokers

        /// <summary>
        /// Only victims sharing a team bit with the local player's facade produce a death
        /// indicator, and only when death indicators are enabled and a local facade exists.
        /// </summary>
        private void OnPawnKilled(BasePlayerController victim, BasePlayerController instigator, KillInfo info)
        {
            if (!_showDeath)
            {
                return;
            }

            if (victim == null)
            {
                return;
            }

            if (_client == null || _client.LocalPlayerFacade == null)
            {
                return;
            }

            if ((victim.Team & _client.LocalPlayerFacade.Team) == 0)
            {
                return;
            }

            var entity = victim.ControlledEntity;

            if (entity is CharacterEntity)
            {
                DisplayDeathIndicatorRoutine(entity as CharacterEntity);
            }
        }

        /// <summary>
        /// A repeated spawn signal for the same entity adds it to the list again. A despawn removes
        /// only one occurrence because List.Remove removes the first match.
        /// </summary>
        private void OnEntitySpawned(INetworkedEntity entity)
        {
            if (entity is CharacterEntity)
            {
                var facade = entity as CharacterEntity;

                if (facade.IsOwner)
                {
                    _localPlayer = facade;
                }
                else
                {
                    _players.Add(facade);
                }
            }
            else if (entity is PickupBase)
            {
                var facade = entity as PickupBase;
                _pickups.Add(facade);
            }
        }

        private void OnEntityDespawned(INetworkedEntity entity)
        {
            if (entity is PickupBase)
            {
                var facade = entity as PickupBase;
                _pickups.Remove(facade);
            }
            else if (entity is CharacterEntity)
            {
                var facade = entity as CharacterEntity;
                if (facade.IsOwner)
                {
                    _localPlayer = null;
                }
                else
                {
                    _players.Remove(facade);
                }
            }

            // Runs for every despawned entity, whatever its type, so its indicator is returned to
            // the factory.
            Remove(entity);
        }

        /// <summary>
        /// Blinks the indicator of a damaged teammate other than the local player. Here the team
        /// test is exact equality, not the bitwise test used in TrackPlayers. An indicator spawned
        /// here is kept or removed by the next Tick.
        /// </summary>
        private void OnPlayerDamaged(BasePlayerController victim, BasePlayerController instigator, DamageInfo damageInfo)
        {
            bool isDamageVisible = _localPlayer != null && _localPlayer.Owner != null && victim != null && victim.ControlledEntity != null && _localPlayer != victim.ControlledEntity && victim.Team == _localPlayer.Owner.Team;

            if (isDamageVisible)
            {
                EdgeIndicator edgeIndicator = FindOrCreate(victim.ControlledEntity as INetworkedEntity);
                if (edgeIndicator != null)
                {
                    edgeIndicator.Blink();
                }
            }
        }

        #endregion

        #region Bounty Invokers

        /// <summary>
        /// Only the target's PlayerID is kept. Rarity and timing are ignored, and a new bounty
        /// replaces any previous target.
        /// </summary>
        private void OnBountyAvailable(PawnFacade targetPlayer, int rarity, double expirationTime, int totalDuration)
        {
            _bountyTargetID = targetPlayer.PlayerID;
        }

        /// <summary>
        /// Completion and loss both clear the target the same way, whichever player is passed.
        /// </summary>
        private void OnBountyCompleted(PawnFacade bountyTarget)
        {
            _bountyTargetID = -1;
        }

        private void OnBountyLost(BountyLostStatus bountyLostStatus)
        {
            _bountyTargetID = -1;
        }

        #endregion
    }
}
