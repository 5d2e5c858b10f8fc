/*
 * Runs the game camera as a state machine on top of ProCamera2D, with states for spectating the
 * whole map, a spawn cinematic, following the local pawn, following its killer, holding the last
 * position, and two tutorial states. Game, arena, network and tutorial signals call ChangeState,
 * which runs ExitState for the old state and EnterState for the new one. While the current
 * tutorial step overrides the camera, only calls flagged as coming from the tutorial get through.
 * LateTick feeds aim, recoil, movement and nearby-enemy offsets into influence components, eases
 * the audio listener mirror, moves parallax layers and runs the spectator follow timers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using Neon.Core.Client;
using Neon.Core.Entities;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Tickers;
using Source.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Arenas;
using Source.Game.Data;
using Source.Game.Gameplay;
using Source.Game.InputDevices;
using Source.Game.Menus;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Projectiles;
using Source.Game.Settings;
using NorviRio.Core;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Source.Game.Cameras
{
    /// <summary>
    /// Unity adds the three ProCamera2D components if they are not already present when this
    /// behaviour is added. The matching serialized fields below still have to be linked in the
    /// inspector, and Initialize only logs an error if the boundaries link is not set.
    /// </summary>
    [RequireComponent(typeof(ProCamera2D))]
    [RequireComponent(typeof(ProCamera2DNumericBoundaries))]
    [RequireComponent(typeof(ProCamera2DShake))]
    public sealed class CameraController : SYBEVANBehaviour, ICameraController, IInitialize, IDelayedInitialize, ILateTickable
    {
        #region Constants

        /// <summary>
        /// Used in three ways: it doubles the zoom levels into the zoom influences' screen-height
        /// limits, it is the ease length passed to UpdateScreenSize when zooming out to the map or
        /// in on a killer, and it multiplies the size ratio in the parallax scale factor.
        /// </summary>
        private const float ZoomScale = 2.0f;
        /// <summary>
        /// Seconds after each local spawn during which LateTick keeps counting _spawnCooldown
        /// instead of calling UpdateInputInfluences, so aim and enemy offsets do not swing the
        /// camera at once.
        /// </summary>
        private const float SpawnCooldownDuration = 0.5f;

        /// <summary>
        /// Compared against a squared drag length in OnTouchDrag. A spectator must drag about 44.7
        /// input units (the square root of 2000) from the touch start before the followed pawn is
        /// released.
        /// </summary>
        private const float MaxDistanceForFocus = 2000.0f;

        /// <summary>
        /// Seconds added to Time.time in OnTouchUp while a pinch zoom is active. LateTick clears
        /// _zoomStarted only after this delay, so a drag right after the pinch does not drop the
        /// followed pawn.
        /// </summary>
        private const float AllowDragAfterZoomTimer = 0.1f;
        /// <summary>
        /// Applied in OnProjectileExploded to both the felt radius and the shake intensity when the
        /// local player fired the exploding projectile; with both at 1.5, a radius of 4 becomes 6.
        /// </summary>
        private const float OwnExplosionRadiusModifier = 1.5f;
        private const float OwnExplosionIntensityModifier = 1.5f;
        /// <summary>
        /// In UpdateInputInfluences, a weapon whose ShootInterval is below 2.0, or no weapon at all
        /// (read as 0), has its aim offset multiplied by the 0.5 of the next constant.
        /// </summary>
        private const float ShortRangeWeaponInterval = 2.0f;
        private const float ShortRangeWeaponShiftMultiplier = 0.5f;

        #endregion Constants

        private Vector3 _cachedCenterMapPosition;
        /// <summary>
        /// Written only at the end of ChangeState, after ExitState and EnterState have run.
        /// Initialize sets it to None before the first change to Spectate.
        /// </summary>
        private CameraState _currentState;
        /// <summary>
        /// Empty scene object created in Initialize and destroyed in OnDestroy. The camera follows
        /// it whenever it must hold a point that is not a live pawn: the map center, the local
        /// pawn's last position, a tutorial target, or the place where a spectated pawn died.
        /// </summary>
        private Transform _cameraPositionCache;
        /// <summary>
        /// Holds the ghosted pawn's server position; the SpawnCinematic state slides the camera to
        /// it.
        /// </summary>
        private Transform _spawnPositionCache;
        /// <summary>
        /// ProCamera2D target for the local pawn, or for the cache pinned at its position while a
        /// killer is followed. UnfollowAllTargets clears it together with the other targets.
        /// </summary>
        private CameraTarget _playerTarget;
        /// <summary>
        /// Cache target added in the tutorial branches so its influence can be faded in or out
        /// against _playerTarget.
        /// </summary>
        private CameraTarget _ftueCachedTarget;
        private PawnFacade _localPlayer;
        /// <summary>
        /// At most one DoFollowKiller run exists at a time. Entering FollowKiller stops any earlier
        /// run, ExitState stops it, and the coroutine clears this field itself when it finishes.
        /// </summary>
        private Coroutine _followKillerCoroutine;
        private PawnFacade _killer;
        /// <summary>
        /// Camera size for following a pawn, already multiplied by the aspect-ratio correction in
        /// Initialize. _playerMaxZoomLevel below is corrected the same way and also divides the
        /// enemy-scan offset.
        /// </summary>
        private float _playerZoomLevel;
        private float _playerMaxZoomLevel;

        /// <summary>
        /// Built once in Initialize from KillerFollowDelay, or 2 seconds when GameSettings is
        /// absent, and yielded by each DoFollowKiller run.
        /// </summary>
        private WaitForSeconds _killerFollowDelay;

        /// <summary>
        /// Set by OnWeaponFired and cleared by the next UpdateInputInfluences, so the recoil offset
        /// is applied for one update and then drops back to zero.
        /// </summary>
        private bool _hasShotImpulse;
        private float _firingLastHeld;
        private Vector2 _offsetTarget;
        /// <summary>
        /// The arena's own list, taken in SetDisplaySettings; UpdateBackground moves and scales
        /// each entry every late tick.
        /// </summary>
        private List<ArenaParallaxObject> _parallaxObjects;
        /// <summary>
        /// Reused work vectors for parallax layers. Only x and y are ever written, so their z stays
        /// at zero and every layer is placed at a local z of zero.
        /// </summary>
        private Vector3 _lastUsedParallaxPosition;
        private Vector3 _lastUsedParallaxScale;
        /// <summary>
        /// Parallel lists rebuilt on each UpdateInputInfluences call: index i holds an in-range
        /// enemy's offset from the local pawn and its squared distance.
        /// </summary>
        private List<Vector3> _enemyPositions;
        private List<float> _enemyDistances;
        /// <summary>
        /// Position and zoom influence components added to this object in Initialize. They stay
        /// null when the camera, ProCamera2D or GameSettings link was not set, which is why every
        /// use checks them.
        /// </summary>
        private CameraPositionInfluence _aimRotationInfluence;
        private CameraPositionInfluence _characterVelocityInfluence;
        private CameraPositionInfluence _gunfireInfluence;
        private CameraPositionInfluence _enemyScanInfluence;
        private CameraZoomInfluence _enemyZoomInfluence;
        private CameraZoomInfluence _characterVelocityZoomInfluence;
        private Vector2 _previousPosition;
        /// <summary>
        /// MirrorPosition component placed on the audio listener so the listener follows this
        /// object. Its RatioZ is set from the arena spectate setting and eased toward 1 outside
        /// spectate mode.
        /// </summary>
        private MirrorPosition _audioServiceMirror;
        /// <summary>
        /// Seconds since the spawn cinematic began; reset in EnterState and used by LateTick as the
        /// lerp clock for RatioZ.
        /// </summary>
        private float _cinematicDuration;
        private float _spawnCooldown;
        /// <summary>
        /// The arena's spectate sound value read in InitSpectateModeZoomSetting; entering Spectate
        /// writes it back into RatioZ.
        /// </summary>
        private float _currentZoomSetting;
        /// <summary>
        /// Renderer transform of the pawn a spectator tapped, paired with
        /// _currentSpectatorFollowFacade. While it is non-null, LateTick runs the respawn and zoom
        /// timers.
        /// </summary>
        private Transform _currentSpectatorFollowTarget;
        private PawnFacade _currentSpectatorFollowFacade;
        /// <summary>
        /// Set when a drag releases the followed pawn. The next OnTouchUp consumes it and skips
        /// pawn selection, so the finger lift that ends the drag does not pick a new pawn.
        /// </summary>
        private bool _invalidateCurrentFollowTarget;
        /// <summary>
        /// Time.time after which LateTick re-adds the spectated pawn as a target once it respawns;
        /// zero means nothing is pending.
        /// </summary>
        private float _spawnTime;
        /// <summary>
        /// True from the moment a two-point touch lands during spectate until LateTick passes
        /// _zoomEndTimer. While it is true, drags do not release the followed pawn.
        /// </summary>
        private bool _zoomStarted;
        private float _zoomEndTimer;



        /// <summary>
        /// Transform whose position drives the parallax offsets in UpdateBackground; Initialize
        /// falls back to this object's transform when it is not linked.
        /// </summary>
        [Tooltip("If no transform is provided, this will default to the transform of this gameObject!")]
        [SerializeField] private Transform _cameraTransform;

        [SerializeField] private Camera _camera;
        [SerializeField] private ProCamera2D _proCamera;
        [SerializeField] private ProCamera2DNumericBoundaries _boundaries;
        [SerializeField] private ProCamera2DShake _shake;
        /// <summary>
        /// Touch pan and zoom. It is enabled on entering spectate with touch input, and disabled on
        /// leaving it or on entering the follow, killer, tutorial or disconnected states.
        /// </summary>
        [SerializeField] private ProCamera2DPanAndZoom _touchPanAndZoom;
        [SerializeField] private ProCamera2DCinematics _cinematic;
        
        /// <summary>
        /// Built once in Initialize so EnterState can add, and DisableSpectateModePlayerFollow
        /// remove, the same delegate instances on TouchInputService.
        /// </summary>
        private Action<InputEventData> _touchDownHandler;
        private Action<InputEventData> _touchUpHandler;
        private Action<InputEventData> _touchDragHandler;
        /// <summary>
        /// Whether touch pan and zoom may be on. It is set on entering Spectate, cleared when this
        /// client's own PlayerFacade appears, and read by OnMenuVisibilityChanged.
        /// </summary>
        private bool _spectateAllowed;

        [Inject]
        private IVisualDataService VisualDataService { get; set; }

        [Inject]
        private LocalPawnCreatedSignal LocalPawnCreatedSignal { get; set; }

        [Inject]
        private LocalPawnDestroyedSignal LocalPawnDestroyedSignal { get; set; }

        [Inject]
        private PlayerShotFiredSignal PlayerShotFiredSignal { get; set; }

        [Inject]
        private GameStateChangedSignal GameStateChangedSignal { get; set; }

        [Inject]
        private LocalPlayerKilledSignal LocalPlayerKilledSignal { get; set; }

        [Inject]
        private ProjectileDestroyedSignal ProjectileDestroyedSignal { get; set; }

        [Inject]
        private IAudioService AudioService { get; set; }

        [Inject]
        private GameSettings GameSettings { get; set; }

        [Inject]
        private IDataService DataService { get; set; }

        [Inject]
        private IArmajetClientService ArmajetClientService { get; set; }

        [Inject]
        private PlayerCreatedSignal PlayerCreatedSignal { get; set; }

        [Inject]
        private ArenaLoadedSignal ArenaLoadedSignal { get; set; }

        [Inject]
        private DisconnectedSignal DisconnectedSignal { get; set; }

        [Inject]
        private SpectateRequestGrantedSignal SpectateRequestGrantedSignal { get; set; }

        /// <summary>
        /// Filled by delayed injection, so DelayedInitialize is the first point where the arena's
        /// parallax layers and background color are read.
        /// </summary>
        [DelayInject]
        private IArena Arena { get; set; }

        [Inject]
        private ArenaLoader ArenaLoader { get; set; }

        [Inject]
        private ITouchInputService TouchInputService { get; set; }

        [Inject]
        private EntityFacadeRemovedSignal EntityFacadeRemovedSignal { get; set; }

        [Inject]
        private INeonService NeonService { get; set; }

        [Inject]
        private MenuVisibilityController MenuVisibilityController { get; set; }

        [Inject]
        private MapContext MapContext { get; set; }

        [Inject]
        private FTUEService FTUEService { get; set; }

        [Inject]
        private FTUEStepChangedSignal FTUEStepChangedSignal { get; set; }

        public Camera Camera
        {
            get { return _camera; }
        }

        /// <summary>
        /// Sets up everything the other members read: the audio mirror, the two cache transforms,
        /// the enemy lists, the killer delay, the zoom levels and the six influence components. It
        /// then adds the signal subscriptions, makes the first change into Spectate and applies any
        /// active tutorial camera step. Most steps check their dependency for null and log instead
        /// of failing.
        /// </summary>
        public void Initialize()
        {
            if (AudioService != null && AudioService.AudioListener != null)
            {
                // The mirror tracks this object on all three axes, so the listener moves with the
                // camera.
                _audioServiceMirror = AudioService.AudioListener.gameObject.AddComponent<MirrorPosition>();
                _audioServiceMirror.SetMirrorTarget(_transform);
                _audioServiceMirror.MirrorX = true;
                _audioServiceMirror.MirrorY = true;
                _audioServiceMirror.MirrorZ = true;
            }

            // Both caches are new root objects rather than children of the camera, so moving them
            // never moves the camera itself.
            _cameraPositionCache = new GameObject("[Camera Move Position Cache]").transform;
            _spawnPositionCache = new GameObject("[Spawn Cache]").transform;

            _currentState = CameraState.None;

            _enemyPositions = new List<Vector3>();
            _enemyDistances = new List<float>();

            if (_cameraTransform == null)
            {
                LogWarning("Camera Transform not provided in the inspector! Using the current gameObject's transform instead!");
                _cameraTransform = _transform;
            }

            if (_boundaries != null)
            {
                // UpdateArenaBounds writes all four numeric boundaries, and the camera relies on
                // each of them being enabled. When any flag is off, Initialize only logs an error
                // and carries on.
                if (!_boundaries.UseNumericBoundaries
                    || !_boundaries.UseTopBoundary || !_boundaries.UseBottomBoundary
                    || !_boundaries.UseLeftBoundary || !_boundaries.UseRightBoundary)
                {
                    LogError("NOTE: CameraController will not stay properly in level bounds if " +
                             "UseNumericBoundaries is turned off or any of the boundary options!");
                }
            }
            else
            {
                LogError("ProCamera2D's NumericBoundaries component not hooked up in the inspector!");
            }

            if (GameSettings != null)
            {
                _killerFollowDelay = new WaitForSeconds(GameSettings.CameraSettings.KillerFollowDelay);
            }
            else
            {
                _killerFollowDelay = new WaitForSeconds(2);
            }

            // LocalPlayerHasJoined is read before the first ChangeState below. When it is false,
            // Spectate is entered with touch spectating enabled; when it is true, Spectate is
            // entered without it.
            bool playerIsSpectating = false;
            if (ArmajetClientService != null)
            {
                // Bounds and MapContext are set before entering Spectate, because
                // EnterState(Spectate) reads MapContext.MapCenter and MapSize.
                UpdateArenaBounds();
                playerIsSpectating = ArmajetClientService.LocalPlayerHasJoined;
            }
            else
            {
                LogError("ArmajetClientService isn't valid!");
            }

            // Each subscription here is undone in OnDestroy. EntityFacadeRemovedSignal is not
            // registered here but only on entering Spectate with touch spectating.
            LocalPawnCreatedSignal?.Register(OnLocalPlayerCreated);
            LocalPawnDestroyedSignal?.Register(OnLocalPlayerDestroyed);
            PlayerShotFiredSignal?.Register(OnWeaponFired);
            ProjectileDestroyedSignal?.Register(OnProjectileExploded);
            LocalPlayerKilledSignal?.Register(OnLocalPlayerKilled);
            GameStateChangedSignal?.Register(OnGameStateChanged);
            ArenaLoadedSignal?.Register(OnArenaLoaded);
            SpectateRequestGrantedSignal?.Register(OnSpectateRequestGranted);
            DisconnectedSignal?.Register(OnDisconnected);
            PlayerCreatedSignal?.Register(OnPlayerCreated);

            //Acquire settings
            if (!ReferenceEquals(_camera, null) && !ReferenceEquals(_proCamera, null)
                                                && !ReferenceEquals(GameSettings, null))
            {
                // The correction is 1 at an aspect of 16:9 and grows as the screen gets narrower.
                // For a 4:3 screen (1.3333) and an AspectRatioZoomModifier of 0.5, it is 1 +
                // (1.7778 − 1.3333) × 0.5 ≈ 1.222, so a PlayerZoomCameraSize of 10 becomes about
                // 12.22. A screen wider than 16:9 makes it less than 1.
                float cameraZoomScalingCorrectionAmount = 1.0f;
                float cameraAspectRatio = _camera.aspect;

                if (!Mathf.Approximately(cameraAspectRatio, 1920.0f / 1080.0f) &&
                    GameSettings != null)
                {
                    // NOTE: This is mostly used in 4 / 3 mode
                    cameraZoomScalingCorrectionAmount +=
                        (1920.0f / 1080.0f - cameraAspectRatio) *
                        GameSettings.CameraSettings.AspectRatioZoomModifier;
                }

                _playerZoomLevel = GameSettings.CameraSettings.PlayerZoomCameraSize * cameraZoomScalingCorrectionAmount;
                _playerMaxZoomLevel = GameSettings.CameraSettings.PlayerMaxZoomCameraSize * cameraZoomScalingCorrectionAmount;

                // Four position influences and two zoom influences are added as components here.
                // UpdateInputInfluences sets their offsets and magnitudes, and EaseInfluencesOut
                // zeroes them.
                _aimRotationInfluence = gameObject.AddComponent<CameraPositionInfluence>();
                _aimRotationInfluence.ProCamera2D = _proCamera;
                _aimRotationInfluence.Data = GameSettings.CameraSettings.PlayerAimInfluence;

                _gunfireInfluence = gameObject.AddComponent<CameraPositionInfluence>();
                _gunfireInfluence.ProCamera2D = _proCamera;
                _gunfireInfluence.Data = GameSettings.CameraSettings.PlayerGunfireInfluence;

                _characterVelocityInfluence = gameObject.AddComponent<CameraPositionInfluence>();
                _characterVelocityInfluence.ProCamera2D = _proCamera;
                _characterVelocityInfluence.Data = GameSettings.CameraSettings.PlayerMovementInfluence;

                _enemyScanInfluence = gameObject.AddComponent<CameraPositionInfluence>();
                _enemyScanInfluence.ProCamera2D = _proCamera;
                _enemyScanInfluence.Data = GameSettings.CameraSettings.EnemyScanInfluence;

                _enemyZoomInfluence = gameObject.AddComponent<CameraZoomInfluence>();
                _enemyZoomInfluence.ProCamera2D = _proCamera;
                _enemyZoomInfluence.ZoomInSmoothness = GameSettings.CameraSettings.PlayerSmoothnessZoomIn;
                _enemyZoomInfluence.ZoomOutSmoothness = GameSettings.CameraSettings.PlayerSmoothnessZoomOut;
                // Both zoom influences are bounded between the player zoom level and the max zoom
                // level, each doubled by ZoomScale; with levels of 10 and 15 the limits are 20 and
                // 30.
                _enemyZoomInfluence.MinScreenHeight = _playerZoomLevel * ZoomScale;
                _enemyZoomInfluence.MaxScreenHeight = _playerMaxZoomLevel * ZoomScale;

                _characterVelocityZoomInfluence = gameObject.AddComponent<CameraZoomInfluence>();
                _characterVelocityZoomInfluence.ProCamera2D = _proCamera;
                _characterVelocityZoomInfluence.ZoomInSmoothness = GameSettings.CameraSettings.PlayerSmoothnessZoomIn;
                _characterVelocityZoomInfluence.ZoomOutSmoothness = GameSettings.CameraSettings.PlayerSmoothnessZoomOut;
                _characterVelocityZoomInfluence.MinScreenHeight = _playerZoomLevel * ZoomScale;
                _characterVelocityZoomInfluence.MaxScreenHeight = _playerMaxZoomLevel * ZoomScale;
            }

            _touchDownHandler = OnTouchDown;
            _touchUpHandler = OnTouchUp;
            _touchDragHandler = OnTouchDrag;

            MenuVisibilityController.MenuVisibilityEvent += OnMenuVisibilityChanged;
            // _currentState is None here, so this always enters Spectate, provided ProCamera2D and
            // GameSettings are present and no tutorial step overrides the camera.
            ChangeState(CameraState.Spectate, !playerIsSpectating);
            // Reads the arena's spectate sound setting into RatioZ. RatioZ is written only when
            // _audioServiceMirror exists, which requires an AudioListener.
            InitSpectateModeZoomSetting();

            // Registered after the first Spectate change. If a tutorial is already running, its
            // current step is applied at once, and because those calls pass calledByFTUE they are
            // not blocked.
            FTUEStepChangedSignal.Register(OnFTUEStepChanged);
            if (FTUEService.IsActive)
            {
                OnFTUEStepChanged(FTUEService.CurrentStep, false);
            }
        }

        /// <summary>
        /// Runs after delayed injection has supplied Arena; sets the background color and prepares
        /// the parallax layers.
        /// </summary>
        public void DelayedInitialize()
        {
            if (Arena != null)
            {
                SetDisplaySettings(Arena.ParallaxLayers, Arena.BackgroundColor);
            }
        }

        /// <summary>
        /// Runs after the frame's regular updates, in this order: pawn influences (FollowPlayer
        /// only, after the spawn cooldown), the audio ratio ease, parallax, then the spectator
        /// follow timers.
        /// </summary>
        public void LateTick()
        {
            if (_currentState == CameraState.FollowPlayer)
            {
                // Keep a small amount of time after spawning to omit orienting the camera towards the target so quickly.
                if (_spawnCooldown >= SpawnCooldownDuration)
                {
                    UpdateInputInfluences();
                }
                else
                {
                    _spawnCooldown += Time.deltaTime;
                }
            }

            // Workaround to a camera zoom jerkiness that occurs when we respawn after death.
            if (_currentState != CameraState.Spectate && _audioServiceMirror != null)
            {
                // RatioZ climbs back to 1 with a growing lerp fraction. With a
                // PlayerZoomTransitionTime of 1 second, _cinematicDuration reaches 1 after one
                // second of frames and the lerp lands exactly on 1. In Spectate the value is left
                // alone, because EnterState sets it from the arena setting.
                var volumeRatioZ = _audioServiceMirror.RatioZ;
                if (volumeRatioZ < 1.0f)
                {
                    _cinematicDuration += Time.deltaTime;
                    _audioServiceMirror.RatioZ =
                        Mathf.Lerp(volumeRatioZ, 1.0f, _cinematicDuration / GameSettings.CameraSettings.PlayerZoomTransitionTime);
                }
            }

            UpdateBackground();

            if (_currentSpectatorFollowTarget != null)
            {
                // A spectated pawn that respawned is followed again once Time.time passes
                // _spawnTime, which OnFacadeSpawned sets 0.2 s after the respawn. The cache target
                // pinned where the pawn died fades to zero influence over 1 second, while the
                // pawn's renderer is added at full influence over 1 second.
                if (_spawnTime > 0.0f && Time.time > _spawnTime)
                {
                    _proCamera.AdjustCameraTargetInfluence(_cameraPositionCache, 0.0f, 0.0f, 1);
                    _proCamera.AddCameraTarget(_currentSpectatorFollowTarget.transform, 1.0f, 1.0f, 1.0f);
                    _spawnTime = 0.0f;
                }

                // Ends the pinch grace period that OnTouchUp started.
                if (_zoomEndTimer > 0.0f && Time.time > _zoomEndTimer)
                {
                    _zoomStarted = false;
                    _zoomEndTimer = 0.0f;
                }

                if (_touchPanAndZoom != null)
                {
                    _touchPanAndZoom.AdjustSize(Time.deltaTime, 0.0f);
                }
            }
        }

        /// <summary>
        /// Destroys the two caches and the mirror created in Initialize, removes every
        /// subscription, parks the audio listener at the origin and clears the injected references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_cameraPositionCache != null)
            {
                Destroy(_cameraPositionCache.gameObject);
            }

            if (_spawnPositionCache != null)
            {
                Destroy(_spawnPositionCache.gameObject);
            }

            if (_audioServiceMirror != null)
            {
                Destroy(_audioServiceMirror);
            }

            LocalPawnCreatedSignal?.UnRegister(OnLocalPlayerCreated);
            LocalPawnDestroyedSignal?.UnRegister(OnLocalPlayerDestroyed);
            PlayerShotFiredSignal?.UnRegister(OnWeaponFired);
            ProjectileDestroyedSignal?.UnRegister(OnProjectileExploded);
            LocalPlayerKilledSignal?.UnRegister(OnLocalPlayerKilled);
            GameStateChangedSignal?.UnRegister(OnGameStateChanged);
            ArenaLoadedSignal?.UnRegister(OnArenaLoaded);
            SpectateRequestGrantedSignal?.UnRegister(OnSpectateRequestGranted);
            DisconnectedSignal?.UnRegister(OnDisconnected);
            PlayerCreatedSignal?.UnRegister(OnPlayerCreated);
            EntityFacadeRemovedSignal?.UnRegister(OnEntityFacadeRemoved);
            FTUEStepChangedSignal?.UnRegister(OnFTUEStepChanged);

            if (MenuVisibilityController != null)
            {
                MenuVisibilityController.MenuVisibilityEvent -= OnMenuVisibilityChanged;
            }

            if (AudioService != null && AudioService.AudioListener != null)
            {
                AudioService.AudioListener.transform.position = Vector3.zero;
            }

            LocalPawnCreatedSignal = null;
            LocalPawnDestroyedSignal = null;
            PlayerShotFiredSignal = null;
            ProjectileDestroyedSignal = null;
            LocalPlayerKilledSignal = null;
            GameStateChangedSignal = null;
            GameSettings = null;
            EntityFacadeRemovedSignal = null;
            MenuVisibilityController = null;
            DisconnectedSignal = null;

            // For edge case where hidden and quitting game, prevent audio listener from getting stuck here
            AudioService = null;
            ArenaLoadedSignal = null;
            SpectateRequestGrantedSignal = null;
            Arena = null;
            DataService = null;
            VisualDataService = null;
            ArmajetClientService = null;

            // TouchInputService is not among the cleared references, and the handler fields are
            // cleared only after this call, so the touch handlers are still detached here.
            DisableSpectateModePlayerFollow();

            _touchDownHandler = null;
            _touchUpHandler = null;
            _touchDragHandler = null;

            MenuVisibilityController = null;
            FTUEStepChangedSignal = null;
        }

        /// <summary>
        /// Does nothing without a linked camera. A null or empty layer list leaves _parallaxObjects
        /// unset, so UpdateBackground skips parallax; otherwise each non-null layer gets its Setup
        /// call before UpdateBackground starts moving it.
        /// </summary>
        private void SetDisplaySettings(List<ArenaParallaxObject> parallaxLayers, Color backgroundColor)
        {
            if (_camera != null)
            {
                _camera.backgroundColor = backgroundColor;
                if (parallaxLayers != null && parallaxLayers.Count > 0)
                {
                    _parallaxObjects = parallaxLayers;
                    if (_parallaxObjects != null)
                    {
                        for (int i = 0; i < _parallaxObjects.Count; i++)
                        {
                            if (_parallaxObjects[i] != null)
                                _parallaxObjects[i].Setup();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the server's map bounds into MapContext's center and size, sets the four
        /// ProCamera2D boundaries, and jumps the camera to the server's spawn point if one is
        /// given. It returns early, changing nothing, until a game instance exists.
        /// </summary>
        private void UpdateArenaBounds()
        {
            if (ArmajetClientService == null || ArmajetClientService.GameInstance == null)
                return;

            var mapBounds = ArmajetClientService.MapBounds;
            var center = mapBounds.Center;
            var extent = mapBounds.Extents;
            // A center of (100, 50) with extents of (60, 30) gives a rect starting at (40, 20)
            // with a size of 120 × 60.
            MapContext.MapCenter = new Vector2(center.X, center.Y);
            MapContext.MapSize = new Rect(center.X - extent.X, center.Y - extent.Y, extent.X * 2, extent.Y * 2);

            // Now that we have a valid map, set the bounds to the full screen size
            if (!ReferenceEquals(_proCamera, null) && !ReferenceEquals(_camera, null))
            {
                // The screen's world size is measured at distances of −z and −z − 1 from the
                // camera, and each boundary is pulled inward by half the difference. If bigSize.x
                // is 40 and smallSize.x is 38, halfDeltaX is 1, so the left boundary is the map's
                // x plus 1 and the right one its x plus width minus 1.
                var smallSize = Utils.GetScreenSizeInWorldCoords(_camera, -_camera.transform.position.z - 1.0f);
                var bigSize = Utils.GetScreenSizeInWorldCoords(_camera, -_camera.transform.position.z);

                var halfDeltaX = (bigSize.x - smallSize.x) / 2.0f;
                var halfDeltaY = (bigSize.y - smallSize.y) / 2.0f;

                _boundaries.TopBoundary = MapContext.MapSize.y + MapContext.MapSize.height - halfDeltaY;
                _boundaries.LeftBoundary = MapContext.MapSize.x + halfDeltaX;

                _boundaries.BottomBoundary = MapContext.MapSize.y + halfDeltaY;
                _boundaries.RightBoundary = MapContext.MapSize.x + MapContext.MapSize.width - halfDeltaX;
            }

            // Recomputed from the rect; for the example above this gives (100, 50) again.
            MapContext.MapCenter = MapContext.MapSize.center;

            var cameraPosition = ArmajetClientService.CameraSpawnPosition;
            if (cameraPosition != null)
            {
                if (_cameraPositionCache != null)
                    _cameraPositionCache.localPosition = new Vector3((float)cameraPosition.Value.X, (float)cameraPosition.Value.Y,
                        _cameraPositionCache.localPosition.z);

                // NOTE: We want this instantly to avoid any stray camera targets that may "float" to the correct position
                _proCamera.MoveCameraInstantlyToPosition(_cameraPositionCache.localPosition);
            }
        }

        /// <summary>
        /// Shakes only when a local pawn exists and the event lies within effectiveRadius ×
        /// ShakeFeltDistanceModifier of it. Strength and duration fall off with distance, and the
        /// shake leans toward the event's direction. shakeIndex selects a preset on the shake
        /// component; an index out of range produces no shake.
        /// </summary>
        private void PerformShake(Vector3 position, float effectiveRadius, float intensity, int shakeIndex)
        {
            if (_shake != null && _transform != null && !ReferenceEquals(_localPlayer, null))
            {
                var localPlayerPosition = _localPlayer.Transform.position;
                // Offset from the local pawn to the event, flattened to 2D.
                Vector2 shakeOrigin = position - localPlayerPosition;
                float shakeDirectionLength = shakeOrigin.magnitude;

                float screenSize = effectiveRadius * GameSettings.CameraSettings.ShakeFeltDistanceModifier;
                if (shakeDirectionLength < screenSize && shakeIndex < _shake.ShakePresets.Count)
                {
                    ShakePreset shakePreset = _shake.ShakePresets[shakeIndex];
                    if (shakePreset != null)
                    {
                        // Get heading from position vector
                        float angle = MathUtility.GetAngle(shakeOrigin) * Mathf.Rad2Deg + 90.0f;

                        // Normalize distance
                        var magnitude = Mathf.Clamp01(shakeDirectionLength / screenSize);

                        // Ease out
                        magnitude = 1f - (magnitude * magnitude);

                        // Scale by effect intensity and magnitude
                        var strength = magnitude * intensity * GameSettings.CameraSettings.ShakeIntensity;
                        
                        // Random factor between −1 and 1, applied only to the rotation, so the
                        // rotational kick varies in size and direction between shakes.
                        var offset = UnityEngine.Random.Range(-1.0f, 1.0f);

                        // With a radius of 4 and a felt-distance modifier of 2, the shake reaches
                        // 8 units. An event 4 units away normalizes to 0.5 and eases to 1 − 0.25 =
                        // 0.75, so the preset's duration and rotation are scaled by 0.75 and its
                        // strength by 0.75 × intensity × ShakeIntensity. At 8 units or more no
                        // shake is started.
                        _shake.Shake(shakePreset.Duration * magnitude,
                            shakePreset.Strength * strength,
                            shakePreset.Vibrato,
                            shakePreset.Randomness,
                            shakePreset.InitialAngle + angle,
                            shakePreset.Rotation * magnitude * offset,
                            shakePreset.Smoothness,
                            shakePreset.IgnoreTimeScale);
                    }
                }
            }
        }
        
        /// <summary>
        /// The single entry point for state changes. It is ignored without ProCamera2D or
        /// GameSettings, and, unless calledByFTUE is set, while a tutorial step overrides the
        /// camera. A change to the current state is skipped unless spectateRequested is true, which
        /// lets Spectate be re-entered to turn on touch spectating.
        /// </summary>
        private void ChangeState(CameraState newState, bool spectateRequested = false, bool calledByFTUE = false)
        {
            if (!calledByFTUE && FTUEService.IsActive && FTUEService.CurrentStep.CameraOverride != FTUECameraState.DontOverride)
                return;
            
            if (_proCamera != null && GameSettings != null)
            {
                if (newState != _currentState || spectateRequested)
                {
                    // Exit runs before Enter, so the old state's listeners, coroutine or cinematic
                    // are released before the new state adds its own.
                    ExitState(_currentState, calledByFTUE);
                    EnterState(newState, spectateRequested, calledByFTUE);
                    _currentState = newState;
                }
            }
        }

        /// <summary>
        /// Clears every ProCamera2D target first, then sets up the targets, zoom and input for the
        /// given state. It repeats the tutorial gate, so it can be called directly, as
        /// OnLocalPlayerCreated does with calledByFTUE, without going through ChangeState.
        /// </summary>
        private void EnterState(CameraState state, bool spectateRequested, bool calledByFTUE = false)
        {
            if (!calledByFTUE && FTUEService.IsActive && FTUEService.CurrentStep.CameraOverride != FTUECameraState.DontOverride)
                return;
            
            UnfollowAllTargets();

            switch (state)
            {
                case CameraState.Spectate:
                    // Touch selection handlers and the facade-removed listener are added only when
                    // spectating was requested; without it Spectate just shows the map.
                    _spectateAllowed = spectateRequested;
                    if (spectateRequested)
                    {
                        if (TouchInputService != null)
                        {
                            TouchInputService.TouchDown += _touchDownHandler;
                            TouchInputService.TouchUp += _touchUpHandler;
                            TouchInputService.TouchDrag += _touchDragHandler;
                        }

                        if (EntityFacadeRemovedSignal != null)
                        {
                            EntityFacadeRemovedSignal.Register(OnEntityFacadeRemoved);
                        }
                        else
                        {
                            LogWarning("EntityFacadeRemovedSignal is null when registering during spectate mode.");
                        }

                        if (!ReferenceEquals(_touchPanAndZoom, null))
                        {
                            _touchPanAndZoom.enabled = true;
                        }
                    }

                    // NOTE: Can be null if ENI was thrown mid-load, for example
                    if (_cameraPositionCache != null)
                    {
                        // NOTE: This is the only time CameraController can initialize MapContext center (the only time we can calculate it at runtime)
                        _cameraPositionCache.localPosition =
                            new Vector3(MapContext.MapCenter.x, MapContext.MapCenter.y, _cameraPositionCache.localPosition.z);
                    }

                    // Sets the camera size to the map's height with no ease.
                    _proCamera.UpdateScreenSize(MapContext.MapSize.height, 0.0f, EaseType.EaseInOut);
                    
                    // A server-given spawn point overrides the map center set above, and the
                    // camera jumps there at once.
                    var cameraSpawnPosition = ArmajetClientService.CameraSpawnPosition;
                    if (cameraSpawnPosition != null)
                        _proCamera.MoveCameraInstantlyToPosition(new Vector2((float)cameraSpawnPosition.Value.X, (float)cameraSpawnPosition.Value.Y));
                    
                    // RatioZ is set back to the arena's spectate value, which LateTick leaves
                    // alone while in this state.
                    if (!ReferenceEquals(_audioServiceMirror, null))
                    {
                        _audioServiceMirror.RatioZ = _currentZoomSetting;
                    }

                    EaseInfluencesOut();
                    break;
                // Slides from wherever the camera is to the ghosted pawn's spawn point over
                // PlayerZoomTransitionTime, zooming to the player level on the way, and restarts
                // the clock LateTick uses for RatioZ.
                case CameraState.SpawnCinematic:
                    if (!ReferenceEquals(_proCamera, null) && !ReferenceEquals(_cinematic, null))
                    {
                        // Slide from current location to player spawn location
                        _proCamera.Reset(true, false, true);
                        _cinematic.CinematicTargets.Clear();
                        _cinematic.AddCinematicTarget(_spawnPositionCache, GameSettings.CameraSettings.PlayerZoomTransitionTime,
                            0.0f, _playerZoomLevel, EaseType.EaseOutQuint, string.Empty, string.Empty);
                        _cinematic.Play();

                        _cinematicDuration = 0.0f;
                    }

                    break;
                // Drops the spectate follow and its facade listeners, disables touch pan, then
                // targets the local pawn. Nothing is targeted if the local pawn is not yet known;
                // during a tutorial, OnLocalPlayerCreated re-enters this state once the pawn
                // arrives.
                case CameraState.FollowPlayer:
                    if (EntityFacadeRemovedSignal != null)
                    {
                        EntityFacadeRemovedSignal.UnRegister(OnEntityFacadeRemoved);
                    }
                    else
                    {
                        LogWarning("EntityFacadeRemovedSignal is null when registering during spectate mode.");
                    }

                    // Called before pan is disabled further down, because unlocking turns pan back
                    // on.
                    UnlockSpectateModeTarget();

                    if (_currentSpectatorFollowFacade != null)
                    {
                        _currentSpectatorFollowFacade.FacadeDied -= OnFacadeDied;
                        _currentSpectatorFollowFacade.FacadeSpawned -= OnFacadeSpawned;
                    }

                    if (!ReferenceEquals(_touchPanAndZoom, null))
                    {
                        _touchPanAndZoom.enabled = false;
                    }

                    if (!ReferenceEquals(_proCamera, null) && !ReferenceEquals(_localPlayer, null))
                    {
                        _proCamera.Reset();

                        // In a tutorial the hand-off is smoothed. The cache is pinned at the
                        // current camera position, and over `time` seconds its influence fades
                        // from full to zero while the pawn's rises from zero, so the camera glides
                        // instead of jumping. The intro step uses the service's own lerp time;
                        // other steps use 1 second.
                        if (FTUEService.IsActive)
                        {
                            var time = 1f;
                            if (FTUEService.CurrentStepIndex == FTUEStepIndex.IntroStep)
                                time = FTUEService.IntroSequenceCameraLerpTime;
                            
                            _proCamera.UpdateScreenSize(_playerZoomLevel, 0.0f, EaseType.EaseInOut);
                            _cameraPositionCache.localPosition = _proCamera.LocalPosition;
                            _ftueCachedTarget = _proCamera.AddCameraTarget(_cameraPositionCache);
                            _proCamera.AdjustCameraTargetInfluence(_ftueCachedTarget, 0.0f, 0.0f, time);
                            _playerTarget = _proCamera.AddCameraTarget(_localPlayer.Transform, 0.0f, 0.0f);
                            _proCamera.AdjustCameraTargetInfluence(_playerTarget, 1.0f, 1.0f, time);
                        }
                        else
                        {
                            _proCamera.UpdateScreenSize(_playerZoomLevel, 0.0f, EaseType.EaseInOut);
                            _playerTarget = _proCamera.AddCameraTarget(_localPlayer.Transform);
                        }
                    }

                    break;
                // Touch pan is turned off, and a fresh DoFollowKiller run replaces any earlier
                // one.
                case CameraState.FollowKiller:
                    if (!ReferenceEquals(_touchPanAndZoom, null))
                    {
                        _touchPanAndZoom.enabled = false;
                    }

                    if (_followKillerCoroutine != null)
                    {
                        StopCoroutine(_followKillerCoroutine);
                        _followKillerCoroutine = null;
                    }

                    _followKillerCoroutine = StartCoroutine(DoFollowKiller());
                    break;
                // Holds still at the local pawn's position or, with no local pawn, at the camera
                // position with the summed influence offsets removed.
                case CameraState.LastPlayerPosition:
                    if (!ReferenceEquals(_proCamera, null) && !ReferenceEquals(_cameraPositionCache, null))
                    {
                        EaseInfluencesOut();

                        if (!ReferenceEquals(_localPlayer, null))
                        {
                            _cameraPositionCache.localPosition = _localPlayer.Transform.position;
                        }
                        else
                        {
                            _cameraPositionCache.localPosition = _proCamera.LocalPosition - _proCamera.InfluencesSum;
                        }

                        _proCamera.RemoveAllCameraTargets();
                        _proCamera.AddCameraTarget(_cameraPositionCache);
                    }

                    break;
                // Eases influences to zero, removes targets over 0.5 seconds and holds the camera
                // on the map center.
                case CameraState.None:
                    if (!ReferenceEquals(_proCamera, null) && !ReferenceEquals(_cameraPositionCache, null))
                    {
                        EaseInfluencesOut();
                        _proCamera.RemoveAllCameraTargets(0.5f);

                        // NOTE: This is the only time CameraController can initialize MapContext center (the only time we can calculate it at runtime)
                        _cameraPositionCache.localPosition = MapContext.MapCenter;
                        _proCamera.AddCameraTarget(_cameraPositionCache);
                    }

                    break;
                // Snaps to a fixed world position at the player zoom level, with touch pan off.
                case CameraState.FTUEStart:
                {
                    _touchPanAndZoom.enabled = false;
                    
                    _proCamera.UpdateScreenSize(_playerZoomLevel, 0.0f, EaseType.EaseInOut);
                    _proCamera.MoveCameraInstantlyToPosition(new Vector2(11.4f, 2.0f));
                    
                    break;
                }
                // Delegates to DoFTUELerpTo, which aims the camera at the object named by the
                // current tutorial step.
                case CameraState.FTUELerpTo:
                {
                    DoFTUELerpTo();
                    break;
                }
                default:
                    LogError("Unsupported CameraState: " + state);
                    break;
            }
        }

        /// <summary>
        /// Releases what the leaving state started; None, FollowPlayer, LastPlayerPosition and the
        /// tutorial states have nothing to release here. It shares the tutorial gate with
        /// ChangeState.
        /// </summary>
        private void ExitState(CameraState state, bool calledByFTUE = false)
        {
            if (!calledByFTUE && FTUEService.IsActive && FTUEService.CurrentStep.CameraOverride != FTUECameraState.DontOverride) 
                return;

            switch (state)
            {
                case CameraState.Spectate:
                    if (!ReferenceEquals(_touchPanAndZoom, null))
                    {
                        _touchPanAndZoom.enabled = false;
                    }

                    DisableSpectateModePlayerFollow();
                    break;
                case CameraState.FollowKiller:
                    if (_killer != null)
                    {
                        _killer.PawnDespawned -= OnKillerDespawned;
                    }

                    if (_followKillerCoroutine != null)
                    {
                        StopCoroutine(_followKillerCoroutine);
                    }

                    _followKillerCoroutine = null;
                    _killer = null;
                    break;
                case CameraState.SpawnCinematic:
                    if (!ReferenceEquals(_cinematic, null))
                    {
                        _cinematic.Stop();
                        _cinematic.CinematicTargets.Clear();
                    }

                    break;
            }
        }

        /// <summary>
        /// Removes every ProCamera2D target and forgets _playerTarget, so a removed target
        /// reference is not adjusted later.
        /// </summary>
        private void UnfollowAllTargets()
        {
            if (_proCamera != null)
            {
                _proCamera.RemoveAllCameraTargets();
                _playerTarget = null;
            }
        }

        /// <summary>
        /// Zeroes the pawn influences, pins the camera at the dead local pawn's position and waits
        /// KillerFollowDelay. Then, if the killer is still alive, it adds the killer as a target
        /// over KillerFocusTime, fades the pinned point out over the same time, and eases the size
        /// to the player zoom level over ZoomScale seconds.
        /// </summary>
        private IEnumerator DoFollowKiller()
        {
            if (_proCamera != null && GameSettings != null)
            {
                if (_aimRotationInfluence != null)
                {
                    _aimRotationInfluence.SetOffset(Vector3.zero);
                }

                if (_gunfireInfluence != null)
                {
                    _gunfireInfluence.SetOffset(Vector3.zero);
                }

                if (_characterVelocityInfluence != null)
                {
                    _characterVelocityInfluence.SetOffset(Vector3.zero);
                }

                if (_enemyScanInfluence != null)
                {
                    _enemyScanInfluence.SetOffset(Vector3.zero);
                }

                // _playerTarget now refers to the pinned cache rather than the pawn; the fade
                // after the wait acts on this cache.
                if (_cameraPositionCache != null && _transform != null && _localPlayer != null)
                {
                    _cameraPositionCache.localPosition = _localPlayer.transform.localPosition;
                    _playerTarget = _proCamera.AddCameraTarget(_cameraPositionCache);
                }

                yield return _killerFollowDelay;

                // A killer that is gone or dead after the wait is skipped, and the camera stays at
                // the pinned point.
                if (_killer != null && _killer.IsAlive)
                {
                    _proCamera.AddCameraTarget(_killer.Transform, 1.0f, 1.0f, GameSettings.CameraSettings.KillerFocusTime);
                    _proCamera.UpdateScreenSize(_playerZoomLevel, ZoomScale, EaseType.EaseOutQuint);
                    if (_playerTarget != null)
                    {
                        _proCamera.AdjustCameraTargetInfluence(_playerTarget, 0, 0, GameSettings.CameraSettings.KillerFocusTime);
                    }
                }
            }

            // Cleared on normal completion, so a later EnterState or ExitState does not try to
            // stop a finished coroutine.
            _followKillerCoroutine = null;
        }
        
        /// <summary>
        /// Moves the camera from the local pawn to the scene object named by the current tutorial
        /// step. The pawn is added as a target and the cache is placed at the named object's local
        /// position; the cache's influence then rises from 0 to 1 over 1 second while the pawn's
        /// drops to 0, and the size eases to the player zoom level. If no object has that name,
        /// only the pawn target and the zeroed influences remain.
        /// </summary>
        private void DoFTUELerpTo()
        {
            if (!FTUEService.IsActive)
            {
                LogError($"{nameof(DoFTUELerpTo)} called while {nameof(FTUEService)} was inactive.");
            }
            
            _touchPanAndZoom.enabled = false;

            if (_proCamera != null)
            {
                if (_aimRotationInfluence != null)
                {
                    _aimRotationInfluence.SetOffset(Vector3.zero);
                }

                if (_gunfireInfluence != null)
                {
                    _gunfireInfluence.SetOffset(Vector3.zero);
                }

                if (_characterVelocityInfluence != null)
                {
                    _characterVelocityInfluence.SetOffset(Vector3.zero);
                }

                if (_enemyScanInfluence != null)
                {
                    _enemyScanInfluence.SetOffset(Vector3.zero);
                }

                if (_cameraPositionCache != null && _transform != null && _localPlayer != null)
                {
                    _playerTarget = _proCamera.AddCameraTarget(_localPlayer.transform);
                }


                EaseInfluencesOut();

                var targetGo = GameObject.Find(FTUEService.CurrentStep.CameraLerpTargetName);
                if (targetGo == null)
                    return;

                _cameraPositionCache.localPosition = targetGo.transform.localPosition;

                // We always let the engine lerp away (0 -> 0 time, 1.0 influence), and determine how long to wait by ourselves
                _ftueCachedTarget = _proCamera.AddCameraTarget(_cameraPositionCache, 0.0f, 0.0f, 0.0f);
                _proCamera.AdjustCameraTargetInfluence(_ftueCachedTarget, 1.0f, 1.0f, 1f);
                
                if (_playerTarget != null)
                {
                    _proCamera.AdjustCameraTargetInfluence(_playerTarget, 0, 0, 1f);
                }

                _proCamera.UpdateScreenSize(_playerZoomLevel, 1.0f, EaseType.EaseOutQuint);
            }
        }

        /// <summary>
        /// Sets each influence's offset or magnitude from the local pawn's current state. It runs
        /// only in FollowPlayer after the spawn cooldown, and does nothing without a local pawn.
        /// </summary>
        private void UpdateInputInfluences()
        {
            //Acquire settings
            if (_localPlayer != null)
            {
                // NOTE: Need to convert Neon angle to Y-up world-space  angle
                var rotation = MathUtility.ConvertNeonToYUpAngle(_localPlayer.Angle) * Mathf.Deg2Rad;

                if (_aimRotationInfluence != null)
                {
                    var aimRotationOffset = Vector3.zero;
                    // While the pawn aims or fires, the offset is the unit vector of the aim
                    // angle, halved for short-interval weapons; otherwise it is zero, so the aim
                    // pull releases when the player stops aiming.
                    if (_localPlayer.IsAiming || _localPlayer.IsFiring)
                    {
                        float multiplier = 1.0f;
                        var shootInterval = _localPlayer.CurrentWeapon?.ShootInterval ?? 0.0f;
                        if (shootInterval < ShortRangeWeaponInterval)
                        {
                            multiplier *= ShortRangeWeaponShiftMultiplier;
                        }

                        aimRotationOffset.x = MathUtility.Cos(rotation);
                        aimRotationOffset.y = MathUtility.Sin(rotation);
                        aimRotationOffset *= multiplier;
                    }

                    _aimRotationInfluence.SetOffset(aimRotationOffset);
                }

                if (_gunfireInfluence != null)
                {
                    var gunfireOffset = Vector3.zero;
                    // Recoil pushes opposite to the aim direction, for one update only.
                    if (_hasShotImpulse)
                    {
                        gunfireOffset.x = -MathUtility.Cos(rotation);
                        gunfireOffset.y = -MathUtility.Sin(rotation);
                        _hasShotImpulse = false;
                    }

                    _gunfireInfluence.SetOffset(gunfireOffset);
                }

                if (_characterVelocityInfluence != null && _characterVelocityZoomInfluence != null)
                {
                    // The position offset uses the normalized velocity, so only the direction of
                    // travel matters; the zoom magnitude uses the raw speed.
                    var localVelocity = _localPlayer.LocalVelocity;
                    _characterVelocityInfluence.SetOffset(localVelocity.normalized);
                    _characterVelocityZoomInfluence.SetMagnitude(localVelocity.magnitude);
                }
                
                if (_enemyScanInfluence != null)
                {
                    // Only enemies closer than MaxEnemyScanDistance count. All comparisons use
                    // squared distances, so no square roots are taken.
                    var cumulativeEnemyPosition = Vector3.zero;

                    float maxScanSize = GameSettings.CameraSettings.MaxEnemyScanDistance;
                    float squaredMaxScanSize = maxScanSize * maxScanSize;

                    float furthestDistance = 0.0f;
                    float closestDistance = squaredMaxScanSize;

                    _enemyPositions.Clear();
                    _enemyDistances.Clear();
                    var aliveEnemyPlayerFaceTargets = ArmajetClientService.PawnFacades;
                    for (int i = 0; i < aliveEnemyPlayerFaceTargets.Count; i++)
                    {
                        var enemyTarget = aliveEnemyPlayerFaceTargets[i];
                        // Skips pawns with IsOwner set, dead or ghosted pawns, and teammates of
                        // the local pawn.
                        if (!enemyTarget.IsOwner && enemyTarget.IsAlive && !enemyTarget.IsGhosted && !enemyTarget.CompareTeam(_localPlayer))
                        {
                            var localPosition = enemyTarget.Position - _localPlayer.Position;
                            var squaredMagnitude = localPosition.sqrMagnitude;
                            if (squaredMagnitude < squaredMaxScanSize)
                            {
                                _enemyPositions.Add(localPosition);
                                _enemyDistances.Add(squaredMagnitude);

                                if (squaredMagnitude > furthestDistance)
                                    furthestDistance = squaredMagnitude;

                                if (squaredMagnitude < closestDistance)
                                    closestDistance = squaredMagnitude;
                            }
                        }
                    }

                    // Each enemy offset is weighted by the closest squared distance over its own
                    // squared distance and divided by the count; the sum is then divided by
                    // _playerMaxZoomLevel. Enemies at (5, 0) and (0, 10) have squared distances of
                    // 25 and 100 and weights of 1 and 0.25, giving (2.5, 0) + (0, 1.25) = (2.5,
                    // 1.25). With a max zoom level of 10 the offset is (0.25, 0.125). With no
                    // enemies in range the offset is zero.
                    var size = _enemyPositions.Count;
                    if (size > 0)
                    {
                        for (int i = 0; i < size; i++)
                        {
                            var weight = closestDistance / _enemyDistances[i];
                            cumulativeEnemyPosition += weight * _enemyPositions[i] / size;
                        }

                        cumulativeEnemyPosition /= _playerMaxZoomLevel;
                    }

                    _enemyScanInfluence.SetOffset(cumulativeEnemyPosition);

                    if (_enemyZoomInfluence != null)
                    {
                        // The zoom magnitude is the furthest in-range squared distance as a share
                        // of the squared scan range. A squared distance of 100 against a range of
                        // 20 (400) gives 0.25; no enemies in range gives 0.
                        _enemyZoomInfluence.SetMagnitude(furthestDistance / squaredMaxScanSize);
                    }
                }
            }
        }

        /// <summary>
        /// Sets all four position offsets and both zoom magnitudes to zero, so the camera settles
        /// on its targets; used when entering views that do not follow the local pawn.
        /// </summary>
        private void EaseInfluencesOut()
        {
            if (_gunfireInfluence != null)
            {
                _gunfireInfluence.SetOffset(Vector3.zero);
            }

            if (_aimRotationInfluence != null)
            {
                _aimRotationInfluence.SetOffset(Vector3.zero);
            }

            if (_characterVelocityInfluence != null)
            {
                _characterVelocityInfluence.SetOffset(Vector3.zero);
            }

            if (_characterVelocityZoomInfluence != null)
            {
                _characterVelocityZoomInfluence.SetMagnitude(0.0f);
            }

            if (_enemyScanInfluence != null)
            {
                _enemyScanInfluence.SetOffset(Vector3.zero);
            }

            if (_enemyZoomInfluence != null)
            {
                _enemyZoomInfluence.SetMagnitude(0.0f);
            }
        }

        /// <summary>
        /// Places each parallax layer relative to its original position by the camera's distance
        /// from the map center times the layer's Speed, and scales it by a zoom factor blended by
        /// the same Speed.
        /// </summary>
        private void UpdateBackground()
        {
            if (_parallaxObjects != null && _parallaxObjects.Count > 0)
            {
                for (int i = 0; i < _parallaxObjects.Count; i++)
                {
                    ArenaParallaxObject parallaxObject = _parallaxObjects[i];
                    if (parallaxObject != null && parallaxObject.Transform != null && Arena != null && _cameraTransform != null)
                    {
                        // A Speed of 0.5 with the camera 10 units right of center moves the layer
                        // 5 units right of its original x.
                        var deltaX = (_cameraTransform.localPosition.x - MapContext.MapCenter.x) * parallaxObject.Speed;
                        var deltaY = (_cameraTransform.localPosition.y - MapContext.MapCenter.y) * parallaxObject.Speed;
                        _lastUsedParallaxPosition.x = parallaxObject.OriginalPosition.x + deltaX;
                        _lastUsedParallaxPosition.y = parallaxObject.OriginalPosition.y + deltaY;
                        parallaxObject.Transform.localPosition = _lastUsedParallaxPosition;

                        if (GameSettings != null && _camera != null)
                        {
                            // The factor is a lerp from 1 toward orthographicSize /
                            // _playerZoomLevel × ZoomScale, evaluated left to right. At the player
                            // zoom level the ratio is 2, so a Speed of 0.5 gives 1.5 and a Speed
                            // of 0 leaves the scale unchanged.
                            var zoomModifier = Mathf.Lerp(1.0f, _camera.orthographicSize / _playerZoomLevel * ZoomScale, parallaxObject.Speed);
                            _lastUsedParallaxScale.x = parallaxObject.OriginalScale.x * zoomModifier;
                            _lastUsedParallaxScale.y = parallaxObject.OriginalScale.y * zoomModifier;
                            parallaxObject.Transform.localScale = _lastUsedParallaxScale;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the last loaded map by ArenaLoader.LastLoadedMapID and keeps the value for its
        /// asset in _currentZoomSetting, which entering Spectate restores later.
        /// </summary>
        private void InitSpectateModeZoomSetting()
        {
            if (DataService != null && ArenaLoader != null && GameSettings != null)
            {
                Map lastLoadedMap = DataService.GetMap(ArenaLoader.LastLoadedMapID);
                _currentZoomSetting = GameSettings.CameraSettings.GetArenaSpecateSoundSetting(lastLoadedMap.Asset);
                if (_audioServiceMirror != null)
                {
                    _audioServiceMirror.RatioZ = _currentZoomSetting;
                }
            }
        }

        /// <summary>
        /// Detaches only the three touch handlers added on entering Spectate.
        /// </summary>
        private void DisableSpectateModePlayerFollow()
        {
            if (TouchInputService != null)
            {
                TouchInputService.TouchDown -= _touchDownHandler;
                TouchInputService.TouchUp -= _touchUpHandler;
                TouchInputService.TouchDrag -= _touchDragHandler;
            }
        }

        // EVENT HANDLERS

        private void OnLocalPlayerKilled(LocalPlayerKilledInfo info)
        {
            // Finds the killer's pawn by matching PlayerID with the instigator, watches for its
            // despawn and switches to FollowKiller. If no pawn matches, the state stays as it is;
            // with no instigator the camera holds the last player position.
            if (info.Instigator != null)
            {
                for (var i = 0; i < ArmajetClientService.PawnFacades.Count; i++)
                {
                    var pawnFacade = ArmajetClientService.PawnFacades[i];
                    
                    if (pawnFacade.PlayerID == info.Instigator.PlayerID)
                    {
                        _killer = pawnFacade;
                        _killer.PawnDespawned += OnKillerDespawned;
                        ChangeState(CameraState.FollowKiller);
                        break;
                    }
                }
            }
            else
            {
                ChangeState(CameraState.LastPlayerPosition);
            }
        }

        /// <summary>
        /// Remembers the local pawn and listens for its spawn and despawn. An existing player
        /// target is repointed to the new pawn's transform. During a tutorial in FollowPlayer, the
        /// state is entered again directly, because ChangeState would skip an unchanged state.
        /// </summary>
        private void OnLocalPlayerCreated(PawnFacade player)
        {
            if (player != null)
            {
                _localPlayer = player;
                _localPlayer.PawnSpawned += OnLocalPlayerSpawned;
                _localPlayer.PawnDespawned += OnLocalPlayerDespawned;

                if (_playerTarget != null)
                {
                    if (_localPlayer.Transform != null)
                    {
                        _playerTarget.TargetTransform = _localPlayer.Transform;
                    }
                }
                
                if (FTUEService.IsActive && _currentState == CameraState.FollowPlayer)
                    EnterState(_currentState, false, true);
            }
        }

        /// <summary>
        /// Removes the subscriptions from OnLocalPlayerCreated before forgetting the pawn, so no
        /// handlers stay attached to it.
        /// </summary>
        private void OnLocalPlayerDestroyed()
        {
            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned -= OnLocalPlayerSpawned;
                _localPlayer.PawnDespawned -= OnLocalPlayerDespawned;
                _localPlayer = null;
            }
        }

        /// <summary>
        /// Restarts the spawn cooldown. A ghosted spawn plays the cinematic toward the pawn's
        /// server position; a normal spawn follows the pawn at once.
        /// </summary>
        private void OnLocalPlayerSpawned(bool isGhosted)
        {
            _spawnCooldown = 0.0f;

            if (isGhosted)
            {
                _spawnPositionCache.position = _localPlayer.ServerPosition;
                ChangeState(CameraState.SpawnCinematic);
            }
            else
            {
                ChangeState(CameraState.FollowPlayer);
            }
        }

        /// <summary>
        /// Subscribed and unsubscribed together with the spawn handler, but takes no action.
        /// </summary>
        private void OnLocalPlayerDespawned()
        {
        }

        /// <summary>
        /// Passes spectateRequested, so Spectate is entered again with touch spectating even if the
        /// camera is already in Spectate.
        /// </summary>
        private void OnSpectateRequestGranted()
        {
            ChangeState(CameraState.Spectate, true);
        }

        /// <summary>
        /// Stops listening and, if the killer is still being followed, runs the FollowKiller exit,
        /// which stops DoFollowKiller and clears _killer; _currentState itself stays FollowKiller.
        /// </summary>
        private void OnKillerDespawned()
        {
            if (_killer != null)
            {
                _killer.PawnDespawned -= OnKillerDespawned;
                if (_currentState == CameraState.FollowKiller)
                {
                    ExitState(CameraState.FollowKiller);
                }
            }
        }

        /// <summary>
        /// Only the local player's shots with positive recoil count. The gunfire influence's limits
        /// on both axes become recoil times the configured horizontal limit, read from GameSettings
        /// each time so values do not compound; a recoil of 0.5 with a limit of 3 gives 1.5. The
        /// next UpdateInputInfluences applies the offset itself.
        /// </summary>
        private void OnWeaponFired(PawnFacade player)
        {
            if (GameSettings != null && _localPlayer != null && player != null && player.PlayerID == _localPlayer.PlayerID)
            {
                if (_localPlayer.CurrentWeapon.Recoil > 0.0f)
                {
                    var influence = _localPlayer.CurrentWeapon.Recoil * GameSettings.CameraSettings.PlayerGunfireInfluence.MaxHorizontalInfluence;
                    var cameraSetting = _gunfireInfluence.Data;
                    cameraSetting.MaxVerticalInfluence = influence;
                    cameraSetting.MaxHorizontalInfluence = influence;

                    _gunfireInfluence.Data = cameraSetting;
                    _hasShotImpulse = true;
                }
            }
        }

        /// <summary>
        /// Skipped while the cinematic component is playing or the local pawn is dead. Intensity is
        /// knockback over 16, and for the local player's own projectiles both it and the radius
        /// grow by 1.5: a knockback of 8 gives 0.5, or 0.75 when it is the player's own. Shake
        /// preset 0 is used.
        /// </summary>
        private void OnProjectileExploded(ProjectileFacade projectile)
        {
            if (projectile != null && projectile.ProjectileEntity != null && projectile.Transform != null && GameSettings != null
                && _localPlayer != null && _localPlayer.IsAlive && _cinematic != null && !_cinematic.IsPlaying)
            {
                var playerOwnExplosion = projectile.ProjectileEntity.InstigatorID == _localPlayer.PlayerID;
                var damageRadius = projectile.DamageRadius;
                var shakeIntensity = projectile.HitKnockback / 16.0f; //convert from neon random constants to a reasonable level for raw 0-1 float
                if (playerOwnExplosion)
                {
                    damageRadius *= OwnExplosionRadiusModifier;
                    shakeIntensity *= OwnExplosionIntensityModifier;
                }

                PerformShake(projectile.Transform.localPosition, damageRadius, shakeIntensity, 0);
            }
            else if (projectile.ProjectileEntity == null)
            {
                _logger.LogError("Projectile entity is null when during OnProjectileExploded");
            }
        }

        /// <summary>
        /// Ignored in Spectate. Idle and Starting zoom out to the map height over ZoomScale seconds
        /// and center on the map; GameOver holds the last player position; Progress changes
        /// nothing.
        /// </summary>
        private void OnGameStateChanged(GameState state)
        {
            if (_currentState == CameraState.Spectate)
            {
                return;
            }

            switch (state)
            {
                case GameState.Idle:
                case GameState.Starting:
                    _proCamera.UpdateScreenSize(MapContext.MapSize.height, ZoomScale, EaseType.EaseOutQuint);
                    ChangeState(CameraState.None);
                    break;
                case GameState.Progress:
                    break;
                case GameState.GameOver:
                    ChangeState(CameraState.LastPlayerPosition);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Bounds are recomputed first because entering Spectate reads MapContext. This call does
        /// not pass spectateRequested, so it has no effect if the camera is already in Spectate.
        /// </summary>
        private void OnArenaLoaded()
        {
            UpdateArenaBounds();
            ChangeState(CameraState.Spectate);
        }

        /// <summary>
        /// Holds the last position and turns touch pan off.
        /// </summary>
        private void OnDisconnected(ConnectionStatus obj, string message)
        {
            ChangeState(CameraState.LastPlayerPosition);
            _touchPanAndZoom.enabled = false;
        }

        /// <summary>
        /// Stops following a tapped pawn: removes all targets, turns touch pan and zoom back on,
        /// detaches both facade listeners, and clears the follow fields and the pending respawn
        /// time. It does nothing unless both the target and its facade are set.
        /// </summary>
        public void UnlockSpectateModeTarget()
        {
            if (_currentSpectatorFollowTarget != null && _currentSpectatorFollowFacade != null)
            {
                _proCamera.RemoveAllCameraTargets();

                if (!ReferenceEquals(_touchPanAndZoom, null))
                {
                    _touchPanAndZoom.enabled = true;
                    _touchPanAndZoom.TogglePan(true);
                    _touchPanAndZoom.RefreshPanAndZoomState();
                }

                _currentSpectatorFollowFacade.FacadeDied -= OnFacadeDied;
                _currentSpectatorFollowFacade.FacadeSpawned -= OnFacadeSpawned;
                _currentSpectatorFollowTarget = null;
                _currentSpectatorFollowFacade = null;
                _spawnTime = 0.0f;
            }
        }

        /// <summary>
        /// On finger lift in Spectate with no menu open, casts a ray from the touch point and
        /// follows the first alive pawn whose renderer bounds the ray hits.
        /// </summary>
        private void OnTouchUp(InputEventData inputData)
        {
            if (_currentState != CameraState.Spectate || MenuVisibilityController.IsAnyMenuOpen())
                return;

            var pawnTargets = ArmajetClientService.PawnFacades;
            var ray = _proCamera.GameCamera.ScreenPointToRay(new Vector3(inputData.Position.x, inputData.Position.y, 0));
            bool selectedNothing = false;
            // A drag that just released the followed pawn makes this lift select nothing.
            if (_invalidateCurrentFollowTarget)
            {
                selectedNothing = true;
                _invalidateCurrentFollowTarget = false;
            }

            bool hasMovedCamera = false;
            if (!selectedNothing)
            {
                for (var i = 0; i < pawnTargets.Count; i++)
                {
                    var instance = pawnTargets[i];
                    var r = instance.PlayerRenderer;

                    if (r == null)
                    {
                        LogWarning("Renderer was null when attempting to select a target to follow in spectator mode.");
                        continue;
                    }

                    if (!instance.IsAlive)
                        continue;

                    if (r.bounds.IntersectRay(ray))
                    {
                        _proCamera.RemoveAllCameraTargets(0.5f);

                        // Switching from one pawn to another drops the old target and its
                        // listeners; the first pick instead zooms in to 1.1 × the player zoom
                        // level over 1 second.
                        if (_currentSpectatorFollowTarget != null)
                        {
                            if (_currentSpectatorFollowFacade != null)
                            {
                                //unregister from last target
                                _proCamera.RemoveCameraTarget(_currentSpectatorFollowTarget, 0.5f);
                                _currentSpectatorFollowFacade.FacadeDied -= OnFacadeDied;
                                _currentSpectatorFollowFacade.FacadeSpawned -= OnFacadeSpawned;
                            }
                        }
                        else
                        {
                            _proCamera.UpdateScreenSize(_playerZoomLevel * 1.1f, 1.0f, EaseType.EaseOutQuint);
                        }

                        _spawnTime = 0.0f;
                        hasMovedCamera = true;

                        _currentSpectatorFollowFacade = instance;
                        _currentSpectatorFollowTarget = r.transform;
                        
                        // Only FacadeDied is watched while following; OnFacadeDied swaps it for
                        // FacadeSpawned.
                        instance.FacadeDied += OnFacadeDied;
                        _proCamera.AddCameraTarget(_currentSpectatorFollowTarget, 1.0f, 1.0f, 0.5f);

                        break;
                    }
                }
            }

            // Pan stays on only when nothing was picked, so a pick does not also pan the view.
            _touchPanAndZoom.TogglePan(!hasMovedCamera);

            // Don't unset follow target if selected when zooming
            if (_zoomStarted)
            {
                _zoomEndTimer = Time.time + AllowDragAfterZoomTimer;
            }
        }

        /// <summary>
        /// When the spectated pawn dies, pins the camera where it is and then waits for the same
        /// pawn to respawn.
        /// </summary>
        private void OnFacadeDied(PawnFacade facade)
        {
            _cameraPositionCache.localPosition = _proCamera.transform.localPosition;
            _proCamera.RemoveAllCameraTargets();
            _proCamera.AddCameraTarget(_cameraPositionCache);
            
            facade.FacadeSpawned += OnFacadeSpawned;
            facade.FacadeDied -= OnFacadeDied;
        }

        /// <summary>
        /// On respawn, watches for death again and schedules LateTick to re-add the pawn 0.2
        /// seconds later.
        /// </summary>
        private void OnFacadeSpawned(PawnFacade facade)
        {
            facade.FacadeDied += OnFacadeDied;
            facade.FacadeSpawned -= OnFacadeSpawned;
            _spawnTime = Time.time + 0.2f;
        }

        /// <summary>
        /// Turns pan and zoom on for each touch made outside menus; a touch that reports two points
        /// marks the start of a pinch.
        /// </summary>
        private void OnTouchDown(InputEventData inputData)
        {
            if (MenuVisibilityController.IsAnyMenuOpen())
                return;
            
            _touchPanAndZoom.enabled = true;
            if (!_zoomStarted)
            {
                _zoomStarted = _touchPanAndZoom != null && inputData.Count == 2;
            }
        }

        /// <summary>
        /// Releases the followed pawn once a drag moves far enough from its start, unless a pinch
        /// is active or the pan component reports zoom on its last step; the following touch-up
        /// then selects nothing.
        /// </summary>
        private void OnTouchDrag(InputEventData inputData)
        {
            if (MenuVisibilityController.IsAnyMenuOpen())
                return;

            if (!_invalidateCurrentFollowTarget && _touchPanAndZoom.PreviousZoomAmount == 0 &&
                !_zoomStarted && _currentSpectatorFollowTarget != null)
            {
                if ((inputData.Position - inputData.StartPosition).sqrMagnitude > MaxDistanceForFocus)
                {
                    _invalidateCurrentFollowTarget = true;
                    UnlockSpectateModeTarget();
                }
            }
        }

        /// <summary>
        /// Unlocks the spectator follow when the removed entity is a character whose renderer
        /// transform is the followed one.
        /// </summary>
        private void OnEntityFacadeRemoved(INetworkedEntity entity)
        {
            if (entity != null)
            {
                if (_currentSpectatorFollowTarget != null && entity is CharacterEntity)
                {
                    var facade = NeonService.GetEntityFacade<PawnFacade>(entity);
                    if (ReferenceEquals(facade.PlayerRenderer.transform, _currentSpectatorFollowTarget))
                    {
                        UnlockSpectateModeTarget();
                    }
                }
            }
            else
            {
                LogWarning("CameraController: Entity was null when removing facade.");
            }
        }
        
        /// <summary>
        /// When this client's own player is created, spectating input is detached, the follow is
        /// released, and pan and zoom are barred, so later menu changes cannot turn them back on.
        /// </summary>
        private void OnPlayerCreated(Source.Game.Objects.Players.Client.PlayerFacade facade)
        {
            if (facade.IsOwner)
            {
                DisableSpectateModePlayerFollow();
                UnlockSpectateModeTarget();
                
                _spectateAllowed = false;
                _touchPanAndZoom.AllowPan = false;
                _touchPanAndZoom.AllowZoom = false;
            }
        }

        /// <summary>
        /// Touch pan and zoom are on only while spectating is allowed and no menu is open; each
        /// menu change reapplies this rule.
        /// </summary>
        private void OnMenuVisibilityChanged(MenuVisibilityInfo menuinfo)
        {
            var isSpectateInputAllowed = _spectateAllowed && !MenuVisibilityController.IsAnyMenuOpen();
            _touchPanAndZoom.enabled = isSpectateInputAllowed;
            _touchPanAndZoom.AllowPan = isSpectateInputAllowed;
            _touchPanAndZoom.AllowZoom = isSpectateInputAllowed;
        }

        /// <summary>
        /// Maps the step's camera override to a state and passes calledByFTUE, so the tutorial gate
        /// does not block the change. DontOverride returns the camera to following the local pawn.
        /// </summary>
        private void OnFTUEStepChanged(FTUEStep newStep, bool isCompleted)
        {
            switch (newStep.CameraOverride)
            {
                case FTUECameraState.DontOverride:
                    ChangeState(CameraState.FollowPlayer, calledByFTUE: true);
                    break;
                case FTUECameraState.Start:
                    ChangeState(CameraState.FTUEStart, calledByFTUE: true);
                    break;
                case FTUECameraState.LerpTo:
                    ChangeState(CameraState.FTUELerpTo, calledByFTUE: true);
                    break;
            }
        }
    }
}
