/*
 * Client-side presentation of a sentry robot entity. The entity arrives through SetEntity, and
 * OnEntitySpawned starts an asynchronous load of its visual asset. Snapshot changes are then
 * forwarded to that RobotView. After each game tick the entity's position and angle are recorded
 * as a frame, and each LateUpdate blends recorded frames to move the transform and fire the
 * display angle on ActorAngleChangedSignal. The loaded view is linked to this object's context,
 * given a shadow and team colors, and released back to the visual data service on despawn.
 */
using NorviRio.Core;
using NorviRio.Data;
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Context;
using Source.Core.ArmajetClientService;
using Source.Core.NeonService;
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects.Robots.View;
using Source.Game.Util;
using Source.Game.VisualEffects.Player;
using UnityEngine;

namespace Source.Game.Objects.Robots.Client
{
    /// <summary>
    /// Static sentry robot.
    /// </summary>
    public class NeonRobotFacade : SYBEVAN.SYBEVANBehaviour, NeonUnityClient.IEntityFacade, IInitialize
    {
        [Inject]
        private IDataService DataService { get; set; }
        [Inject]
        private INeonService NeonService { get; set; }
        [Inject]
        private GameObjectContext Context { get; set; }
        [Inject]
        private IVisualDataService VisualDataService { get; set; }
        [Inject]
        private ActorAngleChangedSignal ActorAngleChangedSignal { get; set; }
        [Inject]
        private PostGameTickSignal PostGameTickSignal { get; set; }
        [Inject]
        private IArmajetClientService ArmajetClientService { get; set; }
        [Inject]
        private GameStateChangedSignal GameStateChanged { get; set; }
        /// <summary>
        /// Reads the team from the entity's owner, or None while no entity is attached.
        /// </summary>
        public GameTeam Team => _entity?.Owner.Team ?? GameTeam.None;
        private SentryRobotBase _entity = null;
        private RobotView _visualAsset = null;
        /// <summary>
        /// Only x and y are ever written, so z stays 0 from construction.
        /// </summary>
        private Vector3 _cachedVector3 = new Vector3();
        private Weapon _equippedWeapon;
        private ActorShadow _actorShadowInstance;
        /// <summary>
        /// Holds the frames recorded in PostGameTick and blends them in LateUpdate; it is created
        /// in Initialize with the client service timestep.
        /// </summary>
        private Interpolator<RobotFrame> _interpolator;
        /// <summary>
        /// Kept from OnEntitySpawned so that OnRobotLoaded can configure the view and
        /// OnEntityDespawned can release it.
        /// </summary>
        private RobotVisualData _robotVisualData;
        [SerializeField]
        private ActorShadow _shadowPrefab;

        /// <summary>
        /// PostGameTickSignal is optional, but GameStateChanged and ArmajetClientService are used
        /// directly, so both must be injected before this runs.
        /// </summary>
        public void Initialize()
        {
            if (DataService == null)
            {
                _logger.LogError("Data service not injected!");
            }
            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event += PostGameTick;
            }
            // LateUpdate calls the interpolator unconditionally, so it must exist before the first
            // rendered frame.
            _interpolator = new Interpolator<RobotFrame>(ArmajetClientService.Timestep);
            GameStateChanged.Event += OnGameStateChanged;
        }
        /// <summary>
        /// Records one frame per simulation tick, and only while an entity is attached.
        /// </summary>
        void PostGameTick(float dt)
        {
            if (_entity != null)
            {
                _interpolator.AppendFrame(new RobotFrame()
                {
                    Pos = _entity.Position,
                    Angle = _entity.Angle
                });
            }
        }
        /// <summary>
        /// Runs every rendered frame, even before an entity is set. The Neon angle is converted to
        /// the Y-up convention before it is fired to listeners such as RobotAnimator, which
        /// subscribes to this signal type.
        /// </summary>
        public void LateUpdate()
        {
            RobotFrame frame = _interpolator.Interpolate();
            _cachedVector3.x = frame.Pos.X;
            _cachedVector3.y = frame.Pos.Y;
            _transform.position = _cachedVector3;
            float yAngle = Source.Core.Util.MathUtility.ConvertNeonToYUpAngle(frame.Angle);
            ActorAngleChangedSignal.Fire(yAngle);
        }
        /// <summary>
        /// Unregisters from the Neon service only if an entity is still attached. OnEntityDespawned
        /// clears _entity before destroying the GameObject, so that path skips unregistering.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_entity != null)
            {
                NeonService.UnregisterFacade(_entity);
            }
            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event -= PostGameTick;
            }
            GameStateChanged.Event -= OnGameStateChanged;
            _entity = null;
        }
        /// <summary>
        /// The view plays its despawn effects and is released only when the entity has not expired.
        /// The shadow and this GameObject are destroyed in every case.
        /// </summary>
        public void OnEntityDespawned()
        {
            if (_visualAsset != null && !_entity.Expired)
            {
                _visualAsset.StopSpawnSound();
                _visualAsset.PlayDespawnSound();
                _visualAsset.Explode();
                VisualDataService.ReleaseInGameRobot(_robotVisualData, _visualAsset);
            }
            if (_actorShadowInstance != null)
            {
                Destroy(_actorShadowInstance.gameObject);
            }
            _actorShadowInstance = null;
            _entity = null;
            _equippedWeapon = null;
            Destroy(gameObject);
        }
        /// <summary>
        /// Requires SetEntity to have been called. Looks up the gameplay weapon and the visual
        /// data, then starts a load whose callback, OnRobotLoaded, finishes setup.
        /// </summary>
        public void OnEntitySpawned()
        {
            _cachedVector3.x = _entity.Position.X;
            _cachedVector3.y = _entity.Position.Y;
            _equippedWeapon = DataService.GetWeapon(_entity.WeaponID);
            _robotVisualData = VisualDataService.GetRobot(_entity.VisualID);
            VisualDataService.LoadRobotInGame(_robotVisualData, OnRobotLoaded);
        }
        /// <summary>
        /// Compares the previous and incoming states to trigger one-off effects; nothing happens on
        /// the first snapshot, which has no previous state.
        /// </summary>
        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
            SentryRobotNetState previousState = prevState as SentryRobotNetState;
            SentryRobotNetState newNetState = newState as SentryRobotNetState;
            if (previousState == null)
            {
                return;
            }
            // A changed shot counter plays one shot per snapshot: 4 to 5 fires once, and 4 to 6
            // also fires only once.
            if (newNetState.ShotSequence != previousState.ShotSequence)
            {
                FireShot();
            }
            if (_visualAsset != null)
            {
                if (previousState.Health != newNetState.Health)
                {
                    _visualAsset.SetHealth(newNetState.Health);
                }

                // Only the change from not destroyed to destroyed plays the explosion, so later
                // snapshots that are still destroyed do not replay it.
                if (!previousState.Destroyed && newNetState.Destroyed == true)
                {
                    _visualAsset.PlayDespawnSound();
                    _visualAsset.Explode();
                    Destroy(_visualAsset.gameObject);
                }
            }
        }
        /// <summary>
        /// All snapshot handling happens in OnPreSnapshotReceived.
        /// </summary>
        public void OnSnapshotReceived()
        {
        }
        /// <summary>
        /// A non-robot entity leaves _entity null because of the as cast.
        /// </summary>
        public void SetEntity(INetworkedEntity entity)
        {
            _entity = entity as SentryRobotBase;
        }
        /// <summary>
        /// Accepts SentryRobotBase and any type derived from it.
        /// </summary>
        public bool SupportsEntityType(System.Type entityType)
        {
            return typeof(SentryRobotBase).IsAssignableFrom(entityType);
        }

        public void SetTeamColor(GameTeam team, GameTeam localPlayerTeam)
        {
            if (_visualAsset != null)
            {
                _visualAsset.SetTeamColor(team, localPlayerTeam, _entity.Owner.IsOwner);
            }
        }
        /// <summary>
        /// Uses the entity's current angle rather than the interpolated one shown by LateUpdate.
        /// </summary>
        private void FireShot()
        {
            if(_visualAsset != null)
            {
                _visualAsset.FireWeapon(Source.Core.Util.MathUtility.ConvertNeonToYUpAngle(_entity.Angle));
            }
        }
        /// <summary>
        /// The this == null check uses Unity's overloaded equality, so the callback stops if this
        /// facade was destroyed during the load or the entity or its owner is gone.
        /// </summary>
        private void OnRobotLoaded(RobotView robotView, bool fullyLoaded)
        {
            if (this == null || robotView == null || _entity == null || _entity.Owner == null)
            {
                return;
            }
            _visualAsset = robotView;
            _visualAsset.transform.Parent(_transform);
            // If the view carries its own context, that context is linked to this facade's Context
            // and injected here, before Configure and the later calls use the view.
            GameObjectContext context = _visualAsset.GetComponent<GameObjectContext>();
            if (context != null)
            {
                context.CreateCrossLink(Context);
                context.ManualInject();
            }
            _visualAsset.Configure(_robotVisualData, _entity.SpawnID, _entity.Owner.Name);
            if (_shadowPrefab != null)
            {
                _actorShadowInstance = Instantiate<ActorShadow>(_shadowPrefab, _visualAsset.transform);
                _actorShadowInstance.Inject(ArmajetClientService);
                _actorShadowInstance.Display(true);
            }
            // Team color, weapon, spawn sound and health bar are set up only when the entity
            // belongs to a game instance.
            if (_entity.GameInstance != null)
            {
                // With no local player every robot counts as an enemy; otherwise it is an enemy
                // when its owner's team differs from the local player's.
                bool isEnemy = _entity.GameInstance.LocalPlayer == null || !_entity.Owner.CompareTeam(_entity.GameInstance.LocalPlayer);
                // A missing local player is passed as GameTeam.None, which RobotView.SetTeamColor
                // treats as having no team of its own.
                SetTeamColor(_entity.Owner.Team, _entity.GameInstance.LocalPlayer != null ? _entity.GameInstance.LocalPlayer.Team : GameTeam.None);
                _visualAsset.CreateWeapon(_equippedWeapon, VisualDataService.GetWeapon(_entity.WeaponID));
                _visualAsset.PlaySpawnSound(isEnemy);
                _visualAsset.SetInitialHealth(_entity.MaxHealth);
            }
        }
        /// <summary>
        /// At game over only the spawn sound is stopped; the view itself stays.
        /// </summary>
        private void OnGameStateChanged(GameState state)
        {
            if (_visualAsset != null && state == GameState.GameOver)
            {
                _visualAsset.StopSpawnSound();
            }
        }
        /// <summary>
        /// One interpolation sample. Lerp blends position linearly and uses Mathf.LerpAngle for the
        /// angle, treating it as degrees and taking the shortest way round: 350 to 10 at t 0.5
        /// gives 0, not 180.
        /// </summary>
        struct RobotFrame : IInterpolator<RobotFrame>
        {
            public Vector2D Pos;
            public float Angle;
            public RobotFrame Lerp(ref RobotFrame lhs, ref RobotFrame rhs, ref float t)
            {
                return new RobotFrame()
                {
                    Pos = Vector2D.Lerp(lhs.Pos, rhs.Pos, t),
                    Angle = Mathf.LerpAngle(lhs.Angle, rhs.Angle, t)
                };
            }
        }
    }
}
