using Neon.Core;
using NorviRio.Core.Utils;
using NorviRio.Data;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using System.Collections.Generic;

namespace NorviRio.Core
{
    /// <summary>
    /// GameEntity that implements a basic Vultor robot.<br/>
    /// Vultor robots try to locate an enemy target, and once they lay their sights on it, it can fire
    /// a projectile towards it to attempt to damage it.<br/>
    /// Currently, Vultor robots can only target players, not other drones.
    /// </summary>
    public class SentryRobotBase : ActorEntity<SentryRobotBase, SentryRobotNetState>, IMoveableEntity, IRewindableEntity, IAimingEntity
    {
        /// <summary>
        /// Reported by MaxHealth; the net state always sends a fixed health byte instead of this
        /// value.
        /// </summary>
        private const int DefaultMaxHealth = 200;

        /// <summary>
        /// Amount of time left before this entity is destroyed after it expires.
        /// This time will be accounted upon expiration under normal game rules as well as a match over, where time is paused.
        /// </summary>
        public float POST_EXPIRE_DESPAWN_TIME = 2f;

        /// <summary>
        /// Downward acceleration in meters per second squared, applied by SimulatePhysics only
        /// while not grounded; zero leaves the robot where it spawns.
        /// </summary>
        public float Gravity = 0;
        public bool EnableSleeping = false;
        public bool AllowAddForce = false;

        /// <summary>
        /// Radius handed to the CharacterController2D in OnStart and drawn in the debug overlay;
        /// changing it after OnStart does not resize the physics shape.
        /// </summary>
        public float CollisionRadius = 1.5f;
        /// <summary>
        /// Clients render this many seconds behind network time so that two buffered server states
        /// usually bracket the drawn moment.
        /// </summary>
        public float InterpolationBackTime = 0.125f;

        /// <summary>
        /// Slope limit in degrees. If player moves over the slanted ground their speed gets multiplied to resulting slope direction.
        /// If slope is over this limit player starts sliding on ground.
        /// This applies for both up and down slopes.
        /// </summary>
        public float SlopeLimit = 60;

        /// <summary>
        /// The weapon (and its respective properties) that this entity will use during combat.
        /// </summary>
        public int WeaponID;

        /// <summary>
        /// Degrees; a value above -90 (or MaxAimAngle below 90) turns on PID limits in OnStart, and
        /// MinAimAngle is checked first, so when both are set only MinAimAngle takes effect.
        /// </summary>
        public float MinAimAngle = -90;
        public float MaxAimAngle = 90;
        public float ShootVerticalOffset = 0.3f;

        protected Vector2D _velocity;
        protected bool _grounded;
        protected bool _sleeping;
        protected bool _ghosted;
        protected bool _expired;
        protected CharacterController2D _physics;
        protected int _stateBufferCount;
        /// <summary>
        /// Client-side snapshots from SetEntityState, oldest first; when full, the oldest entry is
        /// shifted out.
        /// </summary>
        protected SentryState[] _stateBuffer = new SentryState[32];

        private int _rewindBufferCount;
        /// <summary>
        /// Server-side history for Rewind, oldest first; at one entry per server update, 256
        /// entries bound how far back a hit check can reach.
        /// </summary>
        private SentryState[] _rewindBuffer = new SentryState[256];
        /// <summary>
        /// Holds the live state between Rewind and Restore; null means no rewind is in progress,
        /// and only the first Rewind in a pair records it.
        /// </summary>
        private SentryState? _restoreState;

        /// <summary>
        /// Whether this entity is on the ground.
        /// </summary>
        [JsonIgnore]
        public bool Grounded => _grounded;

        /// <summary>
        /// Whether this entity is sleeping and needs a velocity to be applied for it to 'wake up'.
        /// </summary>
        [JsonIgnore]
        public bool Sleeping { get => _sleeping; set => _sleeping = value; }

        /// <summary>
        /// Whether or not this entity is expired. An expired entity has detonated its explosive material, and will detonate soon after having done so.
        /// </summary>
        [JsonIgnore]
        public bool Expired => _expired;

        /// <summary>
        /// The velocity of this entity in meters per second.
        /// </summary>
        [JsonIgnore]
        public Vector2D Velocity { get => _velocity; set { _velocity = value; _sleeping = false; } }

        /// <summary>
        /// The 2-dimensional position of this entity.
        /// </summary>
        [JsonIgnore]
        public override Vector2D Position
        {
            // Before OnStart and after Reset there is no controller, so the base position is used.
            get
            {
                if (_physics != null)
                {
                    return _physics.Position;
                }
                return base.Position;
            }
            // Both are written so the value survives when _physics is replaced in OnStart or
            // cleared in Reset.
            set
            {
                if (_physics != null)
                {
                    _physics.Position = value;
                }
                base.Position = value;
            }
        }

        protected WeaponContext _weapon;
        protected ProjectileEntity _projectileTemplate;

        protected IMoveableEntity _target;

        /// <summary>
        /// List that contains the list of entities for whom the actor had any shared aggro with.
        /// </summary>
        protected List<IMoveableEntity> _aggro = new List<IMoveableEntity>();

        /// <summary>
        /// Time of the last scan.
        /// </summary>
        protected double _lastScan;

        private AnglePIDController _aimController;
        private float _currentLookVelocity;
        private float _targetAngle;
        private float _slopeLimitSin;

        /// <summary>
        /// Wraps at 256 by byte overflow; clients only see a changed sequence number, so wrapping
        /// is harmless as long as fewer than 256 shots land between two states.
        /// </summary>
        private byte _shotCount;

        public virtual int MaxHealth => DefaultMaxHealth;

        [JsonIgnore]
        public bool WasDisabled { get; set; }

        /// <summary>
        /// Time at which this entity will explode if it is expired.
        /// </summary>
        protected double _explodeTime = -1;

        /// <summary>
        /// One timestamped pose, used both for client interpolation and for server rewind.
        /// </summary>
        protected struct SentryState
        {
            public Vector2D Pos;
            public float Angle;
            public double Timestamp;
        }

        /// <summary>
        /// OnStart must build _physics before the Position setter can forward to it; startPos is
        /// read first from the base position for that reason.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _expired = false;

            // Setup physics simulation
            Vector2D startPos = Position;
            _physics = new CharacterController2D(this.GameInstance.GameArena, this.CollisionRadius);
            _physics.Position = startPos;

            // Fixed seed 1, so every sentry's weapon random stream starts out the same.
            _weapon = new WeaponContext(this.GameInstance, this, new XORShiftRNG(1));
            _weapon.Reset(this.GameInstance.GameData.GetWeapon(WeaponID));
            _projectileTemplate = this.Engine.EntityTable.FindByName<ProjectileEntity>("ProjectileTemplate");

            // Gains (5, 0, 1) give a proportional-derivative controller with no integral term.
            _aimController = new AnglePIDController(5f, 0f, 1f);
            _targetAngle = 0f;

            // Setup limits if they are set
            if ((MinAimAngle - float.Epsilon) > -90f)
            {
                // Shift the angles to align with the left side of the robot
                _aimController.EnableLimits = true;
                // Example: with MinAimAngle -30, the limits become WrapAngle(210) and
                // WrapAngle(-30), so the allowed arc mirrors the lower bound onto the left side.
                _aimController.LimitMin = MathUtils.WrapAngle(-MinAimAngle + 180f);
                _aimController.LimitMax = MathUtils.WrapAngle(MinAimAngle);
            }
            else if ((MaxAimAngle + float.Epsilon) < 90f)
            {
                // Shift the angles to align with the right side of the robot
                _aimController.EnableLimits = true;
                _aimController.LimitMin = MathUtils.WrapAngle(-MaxAimAngle + 180f);
                _aimController.LimitMax = MathUtils.WrapAngle(MaxAimAngle);
            }

            // Set far in the past so the first ScanTargets call always does a full scan.
            _lastScan = -100;

            // Stored as a sine to compare directly with _physics.Slope; for example, 60 degrees
            // gives about 0.866.
            _slopeLimitSin = MathUtils.Sin(SlopeLimit * MathUtils.Deg2Rad);

            _ghosted = false;
        }

        /// <summary>
        /// Resets runtime state for reuse; configuration fields such as Gravity and WeaponID are
        /// kept, and _rewindBufferCount is not reset here.
        /// </summary>
        public override void Reset()
        {
            _physics = null;
            _weapon = null;

            _aggro.Clear();
            _target = null;

            _sleeping = false;
            _stateBufferCount = 0;

            _velocity = Vector2D.Zero;

            _shotCount = 0;

            ClearExplodeTime();

            base.Reset();
        }

        /// <summary>
        /// Only configuration fields are copied; runtime state is rebuilt in OnStart.
        /// </summary>
        public override CloneType CloneEntity<CloneType>()
        {
            var deepCopy = base.CloneEntity<CloneType>();

            deepCopy.Gravity = Gravity;
            deepCopy.EnableSleeping = EnableSleeping;
            deepCopy.CollisionRadius = CollisionRadius;
            deepCopy.AllowAddForce = AllowAddForce;
            deepCopy.WeaponID = WeaponID;
            deepCopy.InterpolationBackTime = InterpolationBackTime;
            deepCopy.MinAimAngle = MinAimAngle;
            deepCopy.MaxAimAngle = MaxAimAngle;
            deepCopy.SlopeLimit = SlopeLimit;
            deepCopy.ShootVerticalOffset = ShootVerticalOffset;

            return deepCopy;
        }

        public override void OnClientUpdate(float dt)
        {
            base.OnClientUpdate(dt);

            // Searches for the first buffered state at or after the render time; index 0 is
            // skipped because it can only serve as a lower bound.
            double interpTime = Engine.NetworkTime - InterpolationBackTime;
            int targetState = 0;
            for (int i = 1; i < _stateBufferCount; i++)
            {
                // Is the current state past the interp time?
                if (_stateBuffer[i].Timestamp >= interpTime)
                {
                    // This becomes the upper bound of lerping
                    targetState = i;
                    break;
                }
            }

            // Also happens when every buffered state is older than interpTime, which freezes the
            // robot at its last drawn pose until newer states arrive.
            if (targetState == 0)
            {
                // Buffer has no other states, so no new positions
                // Or buffer was empty...
                return;
            }

            // Lerp values between targetState-1 and targetState
            int fromState = targetState - 1;
            SentryState from = _stateBuffer[fromState];
            SentryState to = _stateBuffer[targetState];
            // Example: from at 1.00, to at 1.10 and interpTime 1.03 give t = 0.3.
            float t = (float)(interpTime - from.Timestamp);
            t /= (float)(to.Timestamp - from.Timestamp);

            Vector2D lerpPosition = Vector2D.Lerp(from.Pos, to.Pos, t);
            float lerpAngle = MathUtils.LerpAngle(from.Angle, to.Angle, t);

            _physics.Position = lerpPosition;
            Angle = lerpAngle;
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // Sentry Robot is now inactive if expired
            if (_expired)
            {
                // Expired robots stop simulating and only wait for the despawn time that was set
                // at expiry.
                if (_explodeTime > 0 && Engine.NetworkTime >= _explodeTime)
                {
                    Explode();
                }
                return;
            }

            if (!_sleeping)
            {
                SimulatePhysics(dt);
            }

            if (!_ghosted)
            {
                ScanTargets(dt);

                // Check if we actually have something to target.
                if (_target != null && GetAggro(_target) > 0f)
                {
                    // Let's calculate the launch angle we want so we can check if the PID controller can actually aim for it.
                    if (GetLaunchAngle(_target.Position, _target.Velocity * dt, _weapon.WeaponInfo.Force, _weapon.WeaponInfo.ForceGravity, out float launchAngle))
                    {
                        // Angles the PID limits could never reach are only ignored; _targetAngle
                        // keeps its previous value.
                        if (_aimController.ValidAngle(launchAngle))
                        {
                            _targetAngle = launchAngle;

                            // Simulate a projectile arc shot to see if we should try firing.
                            if (CheckProjectileArc(launchAngle, _weapon.WeaponInfo.Force, _weapon.WeaponInfo.ForceGravity, _weapon.WeaponInfo.ExplodeTime, _target.Position, 5f))
                            {
                                _weapon.SetFire(true);
                            }
                            else
                            {
                                _weapon.SetFire(false);
                            }
                        }
                        else
                        {
                            _weapon.SetFire(false);
                        }
                    }
                    else
                    {
                        _weapon.SetFire(false);
                    }
                }
                else
                {
                    _weapon.SetFire(false);
                }

                // Simulate robot "looking" at the target.
                _currentLookVelocity += MathUtils.Clamp(_aimController.Compute(Angle, _targetAngle, dt), -360f, 360f);
                Angle += _currentLookVelocity * dt;

                _weapon.Update(dt);
            }

            // Drained even while ghosted, so shots already queued still spawn.
            while (_weapon.DequeueProjectile(out WeaponQueuedProjectile queuedProjectile))
            {
                FireProjectile(true, _weapon.WeaponInfo, 0, queuedProjectile);
                // Each spawned projectile bumps the sequence that clients read from the net state.
                _shotCount++;
            }

            // Add new state so we can rewind this entity going forward, if needed
            SentryState rewindState = new SentryState()
            {
                Pos = this.Position,
                Angle = this.Angle,
                Timestamp = Engine.NetworkTime,
            };

            // When the buffer is full, entries shift left by one (linear cost per update) to keep
            // it oldest-first, which Rewind's backward search relies on.
            if (_rewindBufferCount == _rewindBuffer.Length)
            {
                for (int i = 0; i < _rewindBuffer.Length - 1; i++)
                {
                    _rewindBuffer[i] = _rewindBuffer[i + 1];
                }
                _rewindBuffer[_rewindBufferCount - 1] = rewindState;
            }
            else
            {
                _rewindBuffer[_rewindBufferCount] = rewindState;
                _rewindBufferCount++;
            }

            // Check for self-destruct (if self-destructing)
            if (_explodeTime > 0 && Engine.NetworkTime >= _explodeTime)
            {
                this.SetExplodeTime(POST_EXPIRE_DESPAWN_TIME);
                _expired = true;
            }
        }

        public override void DrawDebugOverlay()
        {
            base.DrawDebugOverlay();

            if (_sleeping)
            {
                this.DebugDrawer.SetColor(0.5f, 0.5f, 0.5f, 1f);
            }
            else
            {
                this.DebugDrawer.SetColor(1f, 1f, 1f, 1f);
            }
            this.DebugDrawer.DrawCircle(this.Position.X, this.Position.Y, this.CollisionRadius);

            this.DebugDrawer.SetColor(1f, 0f, 0f, 1f);
            Vector2D angle = Vector2D.Rotate(new Vector2D(2f, 0f), Angle);
            this.DebugDrawer.DrawRay(this.Position.X, this.Position.Y, angle.X, angle.Y);
        }

        /// <summary>
        /// Position and angle are written manually from _physics in GetEntityState.
        /// </summary>
        protected override bool AutoSerializePositionAngle => false;

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);

            // Read from _physics directly, so this requires OnStart to have run.
            state.PosX = _physics.Position.X;
            state.PosY = _physics.Position.Y;
            state.Angle = MathUtils.WrapAngle(Angle);
            state.ShotSequence = _shotCount;
            // Always sent at the byte maximum; MaxHealth is not sent over the network.
            state.Health = 255;
            state.VisualID = (byte)VisualID;
            state.Destroyed = _expired;

            return state;
        }

        public override void SetEntityState(SentryRobotNetState state, double timestamp)
        {
            base.SetEntityState(state, timestamp);

            VisualID = state.VisualID;

            SentryState bufferedState = new SentryState();
            bufferedState.Pos.X = state.PosX;
            bufferedState.Pos.Y = state.PosY;
            bufferedState.Angle = state.Angle;
            bufferedState.Timestamp = timestamp;

            // Add new state, discarding the oldest state if there is not enough space
            if (_stateBufferCount < _stateBuffer.Length)
            {
                _stateBuffer[_stateBufferCount++] = bufferedState;
            }
            else
            {
                // Keeps the buffer oldest-first, which OnClientUpdate's forward search assumes.
                for (int i = 0; i < _stateBuffer.Length - 1; i++)
                {
                    _stateBuffer[i] = _stateBuffer[i + 1];
                }
                _stateBuffer[_stateBuffer.Length - 1] = bufferedState;
            }

            // Update fire sequence state, which triggers firing new projectiles on clients
            _shotCount = state.ShotSequence;

            // Update expiration state
            _expired = state.Destroyed;
        }

        protected struct TargetAggro : System.IEquatable<TargetAggro>
        {
            public IPlayableEntity Target;
            public float Aggro;

            public bool Equals(TargetAggro other)
            {
                // Always returns false, so no two TargetAggro values ever compare equal.
                return false;
            }
        }

        /// <summary>
        /// Whether or not a given entity is a valid aggro target.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private bool IsInvalidForTargeting(IMoveableEntity target)
        {
            // Make sure we are not nullptr moment
            if (target == null)
            {
                return true;
            }

            // Check if this entity is destroyed/has perished
            if ((target is IDamageable damageableTarget && !damageableTarget.IsAlive) ||
                (target is GameEntity gameTarget && (gameTarget.IsDestroyed || gameTarget.Engine != Engine)) ||
                (target is IOwnableEntity playableTarget && (playableTarget.Owner?.CompareTeam(this.Owner) == true)) ||
                target is CharacterEntity characterEntity && characterEntity.IsInvisible)
            {
                return true;
            }

            return false;
        }

        private void ScanTargets(float dt)
        {
            if (IsInvalidForTargeting(_target))
            {
                _target = null;
            }

            // A held target is re-evaluated at most every 0.5 seconds; without a target a scan
            // runs on every update.
            if (_target != null && Engine.NetworkTime < _lastScan + 0.5)
            {
                return;
            }

            // Record time of the last scan
            _lastScan = Engine.NetworkTime;

            // Scan targets within radius (Order by distance).
            for (int i = _aggro.Count - 1; i >= 0; i--)
            {
                if (IsInvalidForTargeting(_aggro[i]))
                {
                    _aggro.RemoveAt(i);
                }
            }

            for (int i = 0; i < Engine.Entities.Count; i++)
            {
                if (!(Engine.Entities[i] is IMoveableEntity moveable))
                {
                    continue;
                }
                if (!(moveable is IDamageable damageable))
                {
                    continue;
                }

                // If we can't launch a projectile at the target for some reason, don't target them.
                if (!GetLaunchAngle(moveable.Position, _weapon.WeaponInfo.Force, _weapon.WeaponInfo.ForceGravity, out float launchAngle) || !_aimController.ValidAngle(launchAngle))
                {
                    continue;
                }

                // Definitely don't target undamageable entities...
                CharacterEntity character = moveable as CharacterEntity;
                if (!damageable.CanTakeDamage || !damageable.IsAlive || (character != null && character.IsInvisible))
                {
                    continue;
                }

                // Same team, don't track
                if (moveable is IOwnableEntity actor && (actor.Owner != null) && actor.Owner.CompareTeam(this.Owner))
                {
                    continue;
                }

                // Contains keeps a target from being listed twice across scans.
                if (!_aggro.Contains(moveable))
                {
                    _aggro.Add(moveable);
                }
            }

            // Now, we can select the best target based on distance and LOS.
            float bestAggro = 0f;
            if (_target != null)
            {
                // Give a bit of stickiness to target by making them appear closer than they actually are
                bestAggro = GetAggro(_target) + 0.25f;
            }
            for (int i = 0; i < _aggro.Count; i++)
            {
                float aggro = GetAggro(_aggro[i]);
                // Entities without line of sight score -1 and can never beat the starting value of
                // 0.
                if (aggro > bestAggro)
                {
                    _target = _aggro[i];
                    bestAggro = aggro;
                }
            }
        }

        private float GetAggro(IMoveableEntity entity)
        {
            if (entity == null)
            {
                return 0f;
            }

            bool hasLOS = CheckLOS(entity.Position);

            // Return overall aggro value based on distance score (0 is lowest, 1 is highest)
            //   !LOS -> -1
            //   distance > 100 -> 0
            float distanceScore = 1 - MathUtils.Clamp01((this.Position - entity.Position).Magnitude / 100f);
            return hasLOS ? distanceScore : -1;
        }

        protected bool CheckLOS(Vector2D targetPos)
        {
            // We don't care where the hit position was, only if we have clear path to an entity
            return CheckLOS(this.Position, targetPos, out _);
        }

        protected bool CheckLOS(Vector2D startPos, Vector2D targetPos, out Vector2D hitPos)
        {
            RayHit2D hit;
            // Sweeps a 0.25 m circle against every layer except layer 16; a false result from the
            // sweep is treated as a clear path.
            if (!this.GameInstance.GameArena.SweepCircle(ref startPos, ref targetPos, 0.25f, ~(1 << 16), out hit))
            {
                // We don't care where the hit position was, only if we have clear path to an entity
                // Move back the hit position by 0.5m, away from the normal, assuming the entity is not an extremely small target
                hitPos = hit.Point + hit.Normal * 0.5f;
                return true;
            }
            hitPos = hit.Point + hit.Normal * 0.5f;
            return false;
        }

        /// <summary>
        /// Checks whether or not a projectile on a linear path is within a threshold distance from a target position at a given trajectory.<br/>
        /// This function does account for projectile flight path and # of frames between shot.
        /// </summary>
        /// <param name="launchAngle">Angle the projectile is being fired at.</param>
        /// <param name="projectileSpeed">Speed of the projectile.</param>
        /// <param name="projectileGravity">Gravity strength on the projectile (acts downward).</param>
        /// <param name="projectileLifetime">Maximum number of seconds to simulate before stoping calculation.</param>
        /// <param name="targetPosition">Target of the projectile.</param>
        /// <param name="threshold">Distance away that must be considered a hit (in meters).</param>
        /// <returns></returns>
        private bool CheckProjectileArc(float launchAngle, float projectileSpeed, float projectileGravity, float projectileLifetime, Vector2D targetPosition, float threshold)
        {
            // Not worth firing at targets further away than this, since they will more than likely be out of the arena by the time the projectile hits them
            if ((targetPosition - Position).Magnitude > 15f)
            {
                return false;
            }

            // Simple straight line check if projectile does not move in arc
            if (!projectileGravity.NonZero())
            {
                // Example: 10 m at speed 20 gives 0.5 s, which must be less than the projectile
                // lifetime.
                float time = (targetPosition - Position).Magnitude / projectileSpeed;
                return (time < projectileLifetime && CheckLOS(targetPosition));
            }

            Vector2D curPos = Position;
            Vector2D curVel = Vector2D.Rotate(new Vector2D(projectileSpeed, 0), launchAngle);

            // Each step treats velocity as a per-step displacement and subtracts gravity from the
            // vertical speed once per step, with time advancing by 1 per step.
            for (float time = 0; time < projectileLifetime; time++)
            {
                Vector2D nextPos = curPos + curVel;
                // Check if projectile has hit the arena
                if (!CheckLOS(curPos, nextPos, out Vector2D hitPos))
                {
                    curPos = hitPos;
                    break;
                }
                // Check if projectile is within threshold distance to target
                if ((curPos - targetPosition).SquareMagnitude < threshold * threshold)
                {
                    return true;
                }

                curPos = nextPos;
                curVel -= new Vector2D(0f, projectileGravity);
            }

            // Also, we should shoot if the un-hit projectile is in danger zone
            // Check if LOS is on the projectile, or if the projectile US in LOS (the projectile's hit position)
            return ((curPos - targetPosition).SquareMagnitude < threshold * threshold && CheckLOS(curPos, targetPosition, out _));
        }

        /// <summary>
        /// Compute the angle at which a projectile should be launched towards a given target position at a set velocity. This function will account for
        /// target position change during the flight of the projectile.
        /// </summary>
        /// <param name="targetPosition">Position of the target.</param>
        /// <param name="targetDelta">Difference in target position between frames.</param>
        /// <param name="projectileVelocity">Velocity of the projectile.</param>
        /// <param name="projectileGravity">Gravity strength on the projectile (acts downward).</param>
        /// <param name="launchAngle">Degrees at which the projectile should be launched.</param>
        /// <returns>TRUE if a valid launch angle was able to be found. FALSE if there is no way the projectile could reach the target.</returns>
        private bool GetLaunchAngle(Vector2D targetPosition, Vector2D targetDelta, float projectileVelocity, float projectileGravity, out float launchAngle)
        {
            // Holds the robot's position despite the name.
            Vector2D time = Position;
            Vector2D targetPos = targetPosition;

            #region No Gravity
            // This is simple because it is a relatively linear projectile
            if (!projectileGravity.NonZero())
            {
                // Calculate the approximate time it will take for a projectile to hit a linear projectile.
                float deltaMag = (targetPosition - time).Magnitude;
                float force = projectileVelocity;
                float linearApproxTime = deltaMag / force;
                targetPos += targetDelta * linearApproxTime;

                // Since this type is a straight line, simply calculating the angle to the target will allow us to hit it.
                Vector2D deltaNorm = (targetPosition - time).Normalized;
                launchAngle = MathUtils.Atan2(deltaNorm.Y, deltaNorm.X) * MathUtils.Rad2Deg;
                return true;
            }
            #endregion
            #region Simple Gravity
            // Calculate the angle we need to launch using a projectile with the given velocity and gravity.
            if (!GetLaunchAngle(targetPos, projectileVelocity, projectileGravity, out launchAngle))
            {
                return false;
            }

            // Recalculate approxiate time, if targets move a lot we may want to add velocity to hit the target.
            float t_deltaX = targetPos.X - time.X;

            float rad = launchAngle * MathUtils.Deg2Rad;
            float deltaX = MathUtils.Abs(t_deltaX);
            float vx = projectileVelocity * MathUtils.Abs(MathUtils.Cos(rad));

            // Offset position by the target position times a calculated arbitrary projectile time.
            float approxTime = deltaX / vx;
            targetPos += targetDelta * approxTime;

            // Re-calculate angle til we can give a good estimate, the accuracy displayed below is negligable to player aim.
            if (!GetLaunchAngle(targetPos, projectileVelocity, projectileGravity, out var secondLaunch))
            {
                return true;
            }

            launchAngle = secondLaunch;
            #endregion
            return true;
        }

        /// <summary>
        /// Compute the angle at which a projectile should be launched towards a given target position at a set velocity.
        /// </summary>
        /// <param name="targetPosition">Position of the target.</param>
        /// <param name="projectileVelocity">Velocity of the projectile.</param>
        /// <param name="projectileGravity">Gravity strength on the projectile (acts downward).</param>
        /// <param name="launchAngle">Degrees at which the projectile should be launched.</param>
        /// <returns>TRUE if a valid launch angle was able to be found. FALSE if there is no way the projectile could reach the target.</returns>
        private bool GetLaunchAngle(Vector2D targetPosition, float projectileVelocity, float projectileGravity, out float launchAngle)
        {
            Vector2D curPos = Position;
            launchAngle = 0f;

            if (projectileGravity.NonZero())
            {
                Vector2D objective = targetPosition - curPos;
                float x = objective.X;
                float y = objective.Y;
                bool isLeft = x < 0;

                float objVelocity = projectileVelocity;
                float objGravity = projectileGravity;

                // This is the discriminant v^4 - g(g·x² + 2y·v²) of the ballistic angle formula;
                // when negative, Sqrt gives NaN, meaning the target is out of range.
                float equation1 = (objVelocity * objVelocity * objVelocity * objVelocity) - (objGravity * ((objGravity * (x * x)) + 2f * (y * (objVelocity * objVelocity))));

                // Taking the minus root selects the flatter of the two arcs; a zero x divides by
                // zero.
                float angle = MathUtils.Atan((objVelocity * objVelocity - MathUtils.Sqrt(equation1)) / (objGravity * x));

                if (float.IsNaN(angle))
                {
                    return false;
                }
                launchAngle = angle * MathUtils.Rad2Deg;
                // Atan only covers -90 to 90 degrees, so targets to the left are turned 180
                // degrees.
                if (isLeft)
                {
                    launchAngle += 180;
                }
            }
            else
            {
                // Without gravity the angle is left at 0 yet reported as success.
                return true;
            }
            return true;
        }

        protected void FireProjectile(bool isServer, Weapon weaponInfo, int weaponModID)
        {
            if (isServer)
            {
                ProjectileEntity projectile = this.GameInstance.Instantiate(_projectileTemplate);
                Vector2D position = this.Position;
                projectile.Position = position;
                projectile.SetWeaponInfo(weaponInfo);
                projectile.ParentWeaponInfo = this._weapon.WeaponInfo;
                projectile.IsDoubleDamage = false;
                // Fires from the robot centre along its current Angle at force scale 1.
                projectile.Fire(this.Owner, this.Angle, 1.0f, false, false);
            }
        }

        protected void FireProjectile(bool isServer, Weapon weaponInfo, int weaponModID, WeaponQueuedProjectile projectileInfo)
        {
            if (isServer)
            {
                ProjectileEntity projectile = this.GameInstance.Instantiate(this._projectileTemplate);
                projectile.Position = projectileInfo.ShootPos;
                projectile.SetWeaponInfo(weaponInfo);
                projectile.IsDoubleDamage = false;
                // The queued shot carries its own position, angle spread and force.
                projectile.Fire(this.Owner, projectileInfo.ShootAngle + projectileInfo.AngleOffset, projectileInfo.Force, false, false);
            }
        }

        /// <summary>
        /// Adds an acceleration vector to this entity's velocity.
        /// </summary>
        /// <param name="force">Force to be accelerated and added to velocity.</param>
        public virtual void AddForce(Vector2D force)
        {
            if (!AllowAddForce)
            {
                return;
            }

            _velocity += force;
            _sleeping = false;
            _grounded = false;
        }

        /// <summary>
        /// Rewinds the position of the entity to a given network time.
        /// </summary>
        /// <param name="toTime">Network time to rewind to.</param>
        /// <returns>TRUE if the entity has a point to rewind to, FALSE otherwise.</returns>
        public bool Rewind(double toTime)
        {
            // Only the first Rewind before a Restore records the live pose, so nested rewinds all
            // return to the true present.
            if (_restoreState == null)
            {
                _restoreState = new SentryState()
                {
                    Pos = this.Position,
                    Angle = this.Angle,
                    Timestamp = Engine.NetworkTime
                };
            }

            if (_rewindBufferCount == 0)
            {
                return false;
            }

            int rewindPoint = -1;
            // Searches newest to oldest for the latest state at or before toTime; a time older
            // than the whole buffer fails.
            for (int i = _rewindBufferCount - 1; i >= 0; i--)
            {
                if (_rewindBuffer[i].Timestamp <= toTime)
                {
                    // This is the state we want to restore this entity to
                    rewindPoint = i;
                    break;
                }
            }

            if (rewindPoint == -1)
            {
                // No state to rewind to
                return false;
            }

            var rewind = _rewindBuffer[rewindPoint];
            // Only position is rewound; the angle is left at its current value.
            this.Position = rewind.Pos;
            return true;
        }

        /// <summary>
        /// Restores the state of this entity from a prior frame state.
        /// </summary>
        public void Restore()
        {
            if (_restoreState == null)
            {
                this.Logger.LogError("Failed to restore frame - no restore state was set! Did you mismatch calls to Rewind/Restore?");
                return;
            }

            // Clearing the state lets the next Rewind record a fresh pose.
            this.Position = _restoreState.Value.Pos;
            _restoreState = null;
        }

        /// <summary>
        /// Gets shoot position based on given weapon's information.
        /// </summary>
        public Vector2D GetShootPos(Weapon weaponInfo, out float angle)
        {
            angle = this.Angle;
            // The shot origin is offset straight up by ShootVerticalOffset and ignores the robot's
            // rotation.
            return Position + new Vector2D(0, ShootVerticalOffset);
        }

        /// <summary>
        /// Gets the next shot's ID and then increments the value for walking back on the next to give every projectile a unique ID.
        /// </summary>
        public byte GetNextShotID()
        {
            return 0;
        }

        protected virtual void SimulatePhysics(float dt)
        {
            // Apply gravity
            if (!_grounded)
            {
                _velocity.Y -= Gravity * dt;
            }
            else
            {
                // Prevent jitter
                // Actually going to ignore y velocity if sliding on an edge
                _velocity.Y = -1;
            }

            Vector2D previousPosition = _physics.Position;

            bool collideWithWalls = true;
            // On slopes steeper than the limit, wall collision is turned off so the robot slides
            // instead of sticking.
            if (_physics.HitGround && _physics.Slope >= _slopeLimitSin)
            {
                collideWithWalls = false;
            }

            // Move with feeback on receiving a hit
            _physics.Move(_velocity * dt, collideWithWalls, false);

            // Grounded + sleeping
            _grounded = _physics.HitGround && _physics.Slope < _slopeLimitSin;

            Vector2D currentPosition = _physics.Position;

            if (EnableSleeping)
            {
                // With sleeping enabled, any update that moves almost nothing puts the body to
                // sleep until Velocity or AddForce wakes it.
                if ((currentPosition - previousPosition).SquareMagnitude <= float.Epsilon)
                {
                    _sleeping = true;
                }
            }
        }

        /// <summary>
        /// Sets the time this entity should self destruct in.
        /// </summary>
        /// <param name="time">Time to self destruct in.</param>
        public void SetExplodeTime(float time)
        {
            // Relative to current network time; for example, 2 at time 100 means it fires at 102.
            _explodeTime = Engine.NetworkTime + time;
        }

        /// <summary>
        /// Clears the time this entity is set to self destruct at.
        /// </summary>
        public void ClearExplodeTime()
        {
            // A value of -1 fails the greater-than-zero checks in OnServerUpdate, which turns the
            // timer off.
            _explodeTime = -1;
        }

        public virtual void Explode()
        {
            // Despawns the robot for clients before it is destroyed locally.
            Engine.ServerContext.Despawn(this);
            this.Destroy();
        }
    }
}
