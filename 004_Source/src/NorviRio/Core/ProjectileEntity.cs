/*
 * Simulates a fired projectile on the server and mirrors it on clients. The server moves it,
 * detects wall and character hits, applies direct and radial damage, spawns fragments and flames,
 * and despawns it. Clients rebuild it from the start position, velocity and fire time sent in net
 * state, or predict it locally, and raise events for visuals. Fire seeds motion and then spawns on
 * the server or registers a predicted copy. Each tick runs UpdateVelocity, then Move (arena
 * raycast and bounce), then CheckDamage (lag-compensated hitscan from the old to the new
 * position). Instances are pooled, so OnStart and Reset clear per-life state and the scratch lists
 * are reused.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Attributes;
using Neon.Core.Server;
using Source.Core.WebServices.Data;
using NorviRio.Core.Utils;
using NorviRio.Data;

namespace NorviRio.Core
{
    /// <summary>
    /// Raised by ClientExplodeProjectile and OnSilentDespawn with the cause and either a surface
    /// normal or the result of CalculateNormalDirection.
    /// </summary>
    public delegate void ProjectileExplodeHandler(ProjectileExplodeCause cause, Vector2D normal);
    /// <summary>
    /// Raised from OnClientUpdate only when Move reports a bounce, which needs an incoming squared
    /// speed of at least MinBounceThresholdSqr.
    /// </summary>
    public delegate void ProjectileBounceHandler(Vector2D normal);
    /// <summary>
    /// Raised on the client once per damageable that a non-sticky projectile hits. hitPos is the
    /// projectile position minus the victim position, not a world position.
    /// </summary>
    public delegate void PredictedProjectileDamagedHandler(Vector2D hitPos, IDamageable victim, BasePlayerController instigator);

    public class ProjectileEntity : PropEntity<ProjectileEntity, ProjectileEntityNetState>, IProjectile, IOwnableEntity
    {
        /// <summary>
        /// Upper bound in seconds for _lagCompRewindTime set in Fire. For example, a client lag of
        /// 0.2 plus a back time of 0.15 gives 0.35, which is clamped to 0.3.
        /// </summary>
        private const float MaxLagCompensation = 0.3f;
        /// <summary>
        /// A client fast-forwards a newly received non-owner projectile only when its start speed
        /// is at or below this value. Faster projectiles start from the synced start position
        /// without replay.
        /// </summary>
        private const float FastForwardSpeedThreshold = 50;
        private const float FastForwardTimeThreshold = 0;

        //Mostly stops single-ray projectiles from bouncing off flat surfaces
        //when grinding slowly along the ground, which can happen as a result of
        //grenades being fragmentation-based and having zero bounce.
        private const float MinBounceThresholdSqr = 25f;

        /// <summary>
        /// Unit vector at angle zero. CalculateNormalDirection rotates it by Angle + 180, so an
        /// Angle of 0 yields (-1, 0), opposite the heading.
        /// </summary>
        private static readonly Vector2D FaceRight = new Vector2D(1, 0);

        /// <summary>
        /// This event and the two below are set to null in Reset, so a pooled instance drops the
        /// handlers of its previous life.
        /// </summary>
        public event ProjectileExplodeHandler OnClientProjectileExploded;
        public event PredictedProjectileDamagedHandler OnClientPredictedProjectileDamaged;
        public event ProjectileBounceHandler OnClientProjectileBounced;

#pragma warning disable 0649
        /// <summary>
        /// GUID of the flame template. OnStart resolves it into _flameEntityTemplate, Carpet looks
        /// it up again, and CloneEntity copies it to clones.
        /// </summary>
        [EntityGUIDRef]
        public string FlameEntityTemplate;
#pragma warning restore 0649

        /// <summary>
        /// World units per second. Move receives Velocity * dt each tick.
        /// </summary>
        protected Vector2D _velocity;
        /// <summary>
        /// Speed kept while spin rotates the velocity, and compared with FastForwardSpeedThreshold
        /// when a client first syncs.
        /// </summary>
        private float _currentSpeed;
        /// <summary>
        /// Scratch collections reused across calls so that explosions, chain checks and flame
        /// searches do not allocate each time.
        /// </summary>
        private List<IDamageable> _tempExplodeList = new List<IDamageable>();
        private List<ProjectileEntity> _tempChainExplodeList = new List<ProjectileEntity>();
        private List<FlameEntity> _tempFlameList = new List<FlameEntity>();
        /// <summary>
        /// Unlike the other scratch lists, this set lasts the whole life of the projectile. It
        /// records every damageable already hit, so penetrating shots damage each target once and
        /// the hitscan filter skips them.
        /// </summary>
        private HashSet<IDamageable> _tempHitList = new HashSet<IDamageable>();
        /// <summary>
        /// Counts GetEntityState calls so that the late-spawn log runs only on the first
        /// serialization. OnStart resets it.
        /// </summary>
        private int _serializecount = 0;
        /// <summary>
        /// Spin value. UpdateVelocity uses it either as a curve input or as a turn rate, and
        /// SetEntityState copies it from the server.
        /// </summary>
        private float _spinTwist;
        /// <summary>
        /// Reseeded in every Fragment call from ShotSequence, so that each side computing the
        /// fragments produces the same spread.
        /// </summary>
        private IRandom _rng = new XORShiftRNG(0);
        /// <summary>
        /// Fragment speed jitter. Each fragment gets extra forward speed in [0, value) and sideways
        /// speed in (-2*value, 2*value).
        /// </summary>
        public float FragmentRandomVelocity = 5;
        private BasePlayerController _instigator;
        private Weapon _weapon;
        private Weapon _parentWeapon;
        /// <summary>
        /// NetworkTime at which the projectile was fired. It is sent to clients, which use it to
        /// work out how far the projectile has already flown.
        /// </summary>
        private double _fireTime;
        /// <summary>
        /// True once the projectile has stopped against geometry, or has expired on the client.
        /// While it is set, the projectile does not move.
        /// </summary>
        private bool _wallStuck;
        /// <summary>
        /// Countdown in seconds. It serves as the stick or wall fuse, and on the client as the
        /// linger time of an exploded predicted copy.
        /// </summary>
        private float _stickExplodeTimer;
        /// <summary>
        /// Doubles direct and radial damage and knockback when set.
        /// </summary>
        private bool _isDoubleDamage;
        private List<RayHit2D> _rayHitList = new List<RayHit2D>();
        /// <summary>
        /// Entity a sticky projectile rides. Each update moves the projectile to this entity's
        /// position.
        /// </summary>
        private IMoveableEntity _stuckEntity;
        /// <summary>
        /// NetworkID captured in Stick. The server compares it with the entity's current ID to
        /// detect that the entity changed.
        /// </summary>
        private NetworkEntityID _stuckID;
        /// <summary>
        /// Filled by CheckDamage with every damageable hit on that call, and read by the caller
        /// immediately afterwards.
        /// </summary>
        private List<IDamageable> _tempCheckDamageList = new List<IDamageable>();
        /// <summary>
        /// Delegate to ProjectileHitscanFilter, created once in OnStart so that hitscans do not
        /// allocate a new delegate on every tick.
        /// </summary>
        private Func<ICollider, GameTeam, bool> _hitscanFilter;
        /// <summary>
        /// Client flag set after a non-predicted projectile exploded locally. The projectile then
        /// idles until the server's kill arrives.
        /// </summary>
        private bool _shouldDestroyOnDespawn;
        /// <summary>
        /// Client flag set when the server despawn arrived before the local explosion. The next
        /// ClientExplodeProjectile call then destroys the projectile at once.
        /// </summary>
        private bool _shouldDestroyOnPredict;
        /// <summary>
        /// Set by Explode. Detonate checks it, so a projectile that already exploded cannot be
        /// chain-detonated again.
        /// </summary>
        private bool _hasExploded;
        /// <summary>
        /// Start position and velocity. These are serialized instead of the current motion, because
        /// clients replay the flight themselves.
        /// </summary>
        private Vector2D _startPos;
        private Vector2D _startVelocity;
        /// <summary>
        /// Seconds of flight since Fire or since the first client sync. Expiry compares it with
        /// ExplodeTime / WeaponForceScale.
        /// </summary>
        private float _timeLived;
        /// <summary>
        /// On the client this stays false until the first SetEntityState arrives, and
        /// OnClientUpdate skips all logic until then.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Number of client ticks skipped before initialization. It is reported as a warning once
        /// state arrives.
        /// </summary>
        private int _triedUpdateCount = 0;
        private FlameEntity _flameEntityTemplate;
        /// <summary>
        /// Byte id that pairs a locally predicted projectile with the server's copy of the same
        /// shot.
        /// </summary>
        private byte _shotSequence;
        /// <summary>
        /// True for a locally predicted copy created by Fire. Any state received from the server
        /// clears it.
        /// </summary>
        private bool _isPredicted;
        /// <summary>
        /// Client guard that lets ClientExplodeProjectile run only once per life.
        /// </summary>
        private bool _exploded;
        private bool _wasFiredByCharacter;
        private bool _isFragment;
        /// <summary>
        /// Seconds by which CheckDamage rewinds the world. Fire sets it on the server for
        /// client-owned shots.
        /// </summary>
        private float _lagCompRewindTime;

        /// <summary>
        /// A sticky weapon with a nonzero projectile size. Such a projectile keeps checking for
        /// damage while stuck to a wall, and the server skips its wall fuse.
        /// </summary>
        private bool IsProximitySensor
        {
            get { return WeaponInfo.IsSticky && WeaponInfo.ProjectileSize > 0; }
        }

        [JsonIgnore]
        public Vector2D Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        [JsonIgnore]
        public Vector2D StartPos
        {
            get { return _startPos; }
        }

        [JsonIgnore]
        public BasePlayerController Owner
        {
            get { return _instigator; }
            set { _instigator = value; }
        }

        [JsonIgnore]
        public float Lifetime
        {
            get { return _timeLived; }
        }

        [JsonIgnore]
        public Weapon WeaponInfo
        {
            get { return _weapon; }
        }

        /// <summary>
        /// Write-only. It is set on fragments so that kills and flames credit the parent weapon
        /// through KillWeaponInfo.
        /// </summary>
        [JsonIgnore]
        public Weapon ParentWeaponInfo
        {
            set { _parentWeapon = value; }
        }

        /// <summary>
        /// Returns the parent weapon when set, otherwise the projectile's own weapon. It is the
        /// weapon passed to damage messages and flames.
        /// </summary>
        [JsonIgnore]
        public Weapon KillWeaponInfo
        {
            get { return _parentWeapon != null ? _parentWeapon : _weapon; }
        }

        [JsonIgnore]
        public IMoveableEntity StuckEntity
        {
            get { return _stuckEntity; }
        }

        [JsonIgnore]
        public int KillCount { get; set; }

        [JsonIgnore]
        public int InstigatorID
        {
            // Returns -1 when the projectile has no instigator.
            get { return _instigator != null ? _instigator.PlayerID : -1; }
        }

        [JsonIgnore]
        public byte ShotSequence
        {
            get { return _shotSequence; }
            set { _shotSequence = value; }
        }

        [JsonIgnore]
        public bool IsDoubleDamage
        {
            set { _isDoubleDamage = value; }
        }

        [JsonIgnore]
        public bool FiredByCharacter
        {
            get { return _wasFiredByCharacter; }
        }

        [JsonIgnore]
        public bool Exploded
        {
            get { return _exploded; }
        }

        /// <summary>
        /// Returns false because GetEntityState writes the start position and the angle itself.
        /// </summary>
        [JsonIgnore]
        protected override bool AutoSerializePositionAngle
        {
            get { return false; }
        }

        [JsonIgnore]
        public bool IsFragment
        {
            get { return _isFragment; }
            set { _isFragment = value; }
        }

        /// <summary>
        /// Seconds of artificial delay that the client still has to absorb. OnClientUpdate reduces
        /// it gradually.
        /// </summary>
        public float SimDelayTime { get; set; }

        [JsonIgnore]
        public float SimDelayTweenPerFrame { get; set; }

        [JsonIgnore]
        public float SimDelayTweenTimeElapsed { get; set; }

        /// <summary>
        /// Serializes the start position, start velocity, fire time, weapon, spin and stuck target
        /// rather than the live position. IsOwner is computed separately for each receiving client.
        /// A destroyed entity returns only the base state.
        /// </summary>
        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            var state = base.GetEntityState<StateType>(targetClient, isInitialState);
            if (IsDestroyed)
            {
                Logger.LogError("Tried to serialize destroyed entity!");
                return state;
            }

            //Since projectiles are predicted with artifical delay, only sync start position & velocity
            state.PosX = _startPos.X;
            state.PosY = _startPos.Y;
            state.Angle = MathUtils.WrapAngle(Angle);
            state.VelX = _startVelocity.X;
            state.VelY = _startVelocity.Y;
            state.WasFiredByCharacter = _wasFiredByCharacter;
            state.IsFragment = _isFragment;
            state.HasInstigator = Owner != null;
            state.IsOwner = Owner == null ? false : targetClient == Owner.OwnerClient;
            state.IsWallStuck = _wallStuck;
            state.ShotSequence = _shotSequence;

            if(state.HasInstigator)
                state.InstigatorID = Owner.PlayerID;

            if (_weapon == null)
            {
                Logger.LogError("Attempted to serialize null weapon for projectile");
            }

            //Warn if there's a wide discrepency between spawn time from client & time on server
            if (_serializecount == 0 && Engine.NetworkTime - _fireTime > 0.25)
            {
                Logger.Log("WTF!?? Time behind on server: {0} ms", (int)((Engine.NetworkTime - _fireTime) * 1000));
            }
            _serializecount++;

            state.FireTime = _fireTime;
            // The weapon ID is narrowed to ushort for the wire. SetEntityState treats 0 as meaning
            // no weapon.
            state.WeaponID = (ushort)_weapon.ID;
            state.SpinTwist = _spinTwist;

            // The stuck target is sent as a raw network id. The client resolves it with
            // Engine.FindByID.
            state.IsStuck = (_stuckEntity != null);
            if (_stuckEntity != null)
            {
                state.StuckToID = _stuckEntity.NetworkID.Value;
            }

            return state;
        }

        /// <summary>
        /// Applies server state. On the first state a client receives, it rebuilds the start motion
        /// and then either hands the projectile to ReplacePredictedProjectile or fast-forwards it
        /// to the present. Every received state marks the projectile as not predicted.
        /// </summary>
        public override void SetEntityState(ProjectileEntityNetState state, double timestamp)
        {
            base.SetEntityState(state, timestamp);
            if (IsDestroyed)
            {
                Logger.LogError("Tried to set entity state for destroyed entity");
                return;
            }

            Angle = state.Angle;
            _fireTime = state.FireTime;
            _wasFiredByCharacter = state.WasFiredByCharacter;
            _isFragment = state.IsFragment;

            // The shot sequence is taken only for the owning client, since it is used to pair with
            // that client's predicted copy.
            if (state.IsOwner)
            {
                _shotSequence = state.ShotSequence;
            }

            if (!state.HasInstigator)
            {
                _instigator = null;
            }
            else
            {
                // The player is looked up only when there is none yet or the id changed, which
                // avoids a search on every state.
                if (_instigator == null || _instigator.PlayerID != state.InstigatorID)
                {
                    _instigator = GameInstance.FindPlayerByID(state.InstigatorID);
                }
            }

            // The weapon is assigned once, and a WeaponID of 0 leaves it unset.
            if (_weapon == null)
            {
                if (state.WeaponID != 0)
                {
                    SetWeaponInfo(GameInstance.GameData.GetWeapon(state.WeaponID));
                }
            }

            //Update values based on weapon
            //Client/server will simulate left/right twist the same, since they use the same rng seed
            //based on when the projectile was fired
            _spinTwist = state.SpinTwist;

            //Update stuck state
            if (state.IsStuck)
            {
                // The fuse starts only on the change from not stuck to stuck, so repeated stuck
                // states do not restart the countdown.
                if (_stuckEntity == null)
                {
                    //Start timer when state is set
                    _stickExplodeTimer = WeaponInfo.StickExplodeTime;
                }

                _stuckEntity = Engine.FindByID(new NetworkEntityID(state.StuckToID)) as IMoveableEntity;
            }

            //Initialization stuff that is based on when the server/client state was received
            if (Engine.ContextType == GameContext.Client)
            {
                // This block runs only once per life, and the _initialized assignment below closes
                // it.
                if (!_initialized)
                {
                    //If this is reached, the projectile wasn't fully synced before it
                    //tried updating with GameEngine.EngineFrame
                    if (_triedUpdateCount > 0)
                    {
                        Logger.LogWarning("Projectile attempted to update for " + _triedUpdateCount +
                                                   " ticks before receiving initial state");
                    }

                    Position = new Vector2D(state.PosX, state.PosY);
                    _velocity.X = state.VelX;
                    _velocity.Y = state.VelY;

                    _startVelocity = _velocity;
                    _startPos = Position;
                    _currentSpeed = _velocity.Magnitude;
                    _timeLived = 0;
                    _initialized = true;
                    _wallStuck = false;

                    // RTT is in milliseconds, and only the owner adds it to the replay time,
                    // converted to seconds.
                    float pingSec = 0;
                    if (state.IsOwner) pingSec = Engine.ClientContext.RTT * 0.001f;
                    float timestep = GameInstance.Timestep;

                    //Offset the fire time by 2 frames into the future to decresa ethe chances of snap-rewinding us
                    double rwTime = (Engine.NetworkTime - state.FireTime) + pingSec + timestep * 2f;

                    // For a shot the local player fired from a character, no fast-forward is done.
                    // The projectile is passed to GameInstance.ReplacePredictedProjectile instead.
                    if (_wasFiredByCharacter && state.IsOwner)
                    {
                        GameInstance.ReplacePredictedProjectile(this);
                    }
                    //Fast forward behind server frame for projectiles that should start at a projected position
                    else if (rwTime >= 0 && _currentSpeed <= FastForwardSpeedThreshold)
                    {
                        // Replays whole timesteps only. A rwTime below one timestep means no
                        // replay at all.
                        for (; rwTime >= timestep; rwTime -= timestep)
                        {
                            OnClientUpdate(timestep);
                        }
                    }
                }
            }
            // Also set outside the client branch, so any context counts as initialized after a
            // state.
            _initialized = true;

            _isPredicted = false;
        }

        /// <summary>
        /// Called when the server removed the entity. If the client already exploded it, or it
        /// never got state, the Expired event fires and it is destroyed now. Otherwise the flag
        /// makes the later local explosion destroy it immediately.
        /// </summary>
        public override void OnSilentDespawn()
        {
            if (_shouldDestroyOnDespawn || !_initialized)
            {
                if (OnClientProjectileExploded != null)
                {
                    OnClientProjectileExploded(ProjectileExplodeCause.Expired, CalculateNormalDirection());
                }
                Destroy();
                OnDespawn();
            }
            else
            {
                _shouldDestroyOnPredict = true;
            }
        }

        public override int GetUpdatePriority(IServerClient client)
        {
            // Sticky projectiles get priority 1 and all others -1.
            return WeaponInfo.IsSticky ? 1 : -1;
        }

        public override bool SilenceDestruction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// After base cloning, copies the two configurable public fields onto the clone.
        /// </summary>
        public override CloneType CloneEntity<CloneType>()
        {
            var clone = base.CloneEntity<CloneType>();
            var projectile = (ProjectileEntity)(object)clone;
            projectile.FlameEntityTemplate = FlameEntityTemplate;
            projectile.FragmentRandomVelocity = FragmentRandomVelocity;
            return clone;
        }

        /// <summary>
        /// Per-life setup for a pooled instance. It clears stick, hit and explosion state, stamps
        /// the fire time, resolves the flame template and registers the projectile as active. Fire
        /// must still be called to give it motion.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _stuckEntity = null;
            _wallStuck = false;
            _tempHitList.Clear();
            _fireTime = Engine.NetworkTime;
            _hasExploded = false;
            KillCount = 0;
            _serializecount = 0;
            _shouldDestroyOnDespawn = false;
            _shouldDestroyOnPredict = false;
            _exploded = false;

            if (_hitscanFilter == null)
            {
                _hitscanFilter = ProjectileHitscanFilter;
            }

            _flameEntityTemplate = Engine.EntityTable.FindByGUID<FlameEntity>(FlameEntityTemplate);

            // If Reset ran, both values are clear here, so this error reveals an instance reused
            // without a reset.
            if (_initialized || _weapon != null)
            {
                Logger.LogError("Got projectile from pool which wasn't fully reset");
            }

            _isFragment = false;

            //Register as active projectile
            GameInstance.RegisterProjectile(this);
        }

        /// <summary>
        /// Returns the instance to a blank state for the pool. It drops event handlers, owner,
        /// weapons and flags, and clears every scratch collection before the base reset.
        /// </summary>
        public override void Reset()
        {
            OnClientProjectileBounced = null;
            OnClientProjectileExploded = null;
            OnClientPredictedProjectileDamaged = null;
            Owner = null;
            _weapon = null;
            _parentWeapon = null;
            _initialized = false;
            _isDoubleDamage = false;
            _triedUpdateCount = 0;
            VisualID = -1;
            _isPredicted = false;
            _shouldDestroyOnDespawn = false;
            _shouldDestroyOnPredict = false;

            _tempChainExplodeList?.Clear();
            _tempCheckDamageList?.Clear();
            _tempExplodeList?.Clear();
            _tempFlameList?.Clear();
            _tempHitList?.Clear();

            base.Reset();
        }

        /// <summary>
        /// Unregisters the projectile. On the client, a real, non-predicted projectile owned by the
        /// local player is also removed from the real-projectile table by shot sequence.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            //Unregister as active projectile
            GameInstance.UnregisterProjectile(this);

            //Remove from predicted/real projeciltes
            if (Context == GameContext.Client && !_isPredicted && Owner != null && Owner.IsOwner)
            {
                GameInstance.RemoveRealProjectile(_shotSequence);
            }
        }

        public override void OnClientUpdate(float dt)
        {
            //Apply time delay
            if (SimDelayTime > float.Epsilon)
            {
                if (SimDelayTweenTimeElapsed < float.Epsilon)
                {
                    // Computed only on the first frame, while elapsed is still zero, so the step
                    // stays fixed for the rest of the delay.
                    SimDelayTweenPerFrame = 1f / ((SimDelayTime * 2) / GameInstance.Timestep);
                }

                //Tween from fast to slow
                var tweenSpeed = MathUtils.Lerp(0.8f, 0.2f, SimDelayTweenTimeElapsed);

                //Advance faster to catch up at the beginning
                var dtTween = dt * tweenSpeed;
                // The clamp stops the delay from going negative once it is nearly used up.
                if (dtTween > SimDelayTime)
                    dtTween = SimDelayTime;

                //Remove time from true dt
                dt -= dtTween;
                SimDelayTime -= dtTween;
                SimDelayTweenTimeElapsed += SimDelayTweenPerFrame;
            }
            // The base update receives only the part of dt that remains after the delay absorbed
            // its share.
            base.OnClientUpdate(dt);

            if (!_initialized)
            {
                //Don't run update logic unless initialized from server
                _triedUpdateCount++;
                return;
            }

            //Destroy predicted projectiles when returning to pregame state
            if (_shouldDestroyOnPredict)
            {
                if (GameInstance.GameMode.State == GameState.Starting || GameInstance.GameMode.State == GameState.GameOver)
                {
                    ClientExplodeProjectile(ProjectileExplodeCause.Despawn, CalculateNormalDirection());
                }
            }

            // A real projectile that already exploded does nothing while it waits for the server
            // kill.
            if (_shouldDestroyOnDespawn && !_isPredicted)
            {
                //This will be destroyed when receiving KillEntityMessage
                return;
            }

            // An exploded predicted copy lingers for the one second set in
            // ClientExplodeProjectile. It is then removed from the predicted table and disposed.
            if (_exploded && _isPredicted)
            {
                _stickExplodeTimer -= dt;
                if (_stickExplodeTimer <= 0)
                {
                    GameInstance.RemovePredictedProjectile(_shotSequence);
                    Destroy();
                    Dispose();
                }
                return;
            }

            var oldPos = Position;

            //
            // Update projectile logic
            //

            if (_stuckEntity != null)
            {
                //Project to latest position that's been updated
                //This will happen after the target entity is moved with the same server frame angle
                Position = _stuckEntity.Position;

                var stuckDamageable = _stuckEntity as IDamageable;
                var isStuckEntityDead = stuckDamageable == null ? false : !stuckDamageable.IsAlive;
                
                //Timer for stick weapon that sticks to a player
                _stickExplodeTimer -= dt;

                if (_stickExplodeTimer <= 0 || isStuckEntityDead)
                {
                    _stuckEntity = null;
                    _wallStuck = true;
                    ClientExplodeProjectile(ProjectileExplodeCause.StickyExploded, CalculateNormalDirection());
                }
            }
            else if (_wallStuck && WeaponInfo.IsSticky)
            {
                //Special timer for proximity sensors stuck against walls
                _stickExplodeTimer -= dt;

                if (_stickExplodeTimer <= 0)
                {
                    ClientExplodeProjectile(ProjectileExplodeCause.StickyExploded, CalculateNormalDirection());
                }
            }
            else if (!_wallStuck)
            {
                //Apply force
                UpdateVelocity(dt);
                // Velocity before Move reflects it. Fragment uses it to aim children off the
                // surface.
                Vector2D oldVelocity = _velocity;

                //Move
                if (Move(Velocity * dt, out bool bounced, out Vector2D normal))
                {
                    //Stuck to a wall
                    _wallStuck = true;
                    _stickExplodeTimer = WeaponInfo.StickExplodeTime;
                    
                    if (WeaponInfo.IsFragmenting)
                    {
                        // Only the owner spawns fragments locally, and never for incendiary
                        // weapons.
                        if (Owner != null && Owner.IsOwner && !WeaponInfo.IsIncendiary)
                        {
                            Fragment(oldVelocity, normal);
                            ClientExplodeProjectile(ProjectileExplodeCause.HitStaticGeo, normal);
                        }
                    }
                    //Stop the grenade like it's rotting or something.
                    if (!WeaponInfo.IsSticky)
                    {
                        ClientExplodeProjectile(ProjectileExplodeCause.HitStaticGeo, normal);
                    }

                }

                //bounced
                if (bounced)
                {
                    if (OnClientProjectileBounced != null)
                    {
                        OnClientProjectileBounced(normal);
                    }
                }

                //Check hits on players
                if ((WeaponInfo.IsClipping == false || (IsProximitySensor && _wallStuck)) && CheckDamage(oldPos, Position))
                {
                    if (_weapon.IsSticky)
                    {
                        // Only the owner predicts sticking, and it sticks to the first damageable
                        // hit.
                        if (Owner.IsOwner)
                        {
                            _stickExplodeTimer =  WeaponInfo.StickExplodeTime;
                            Stick(_tempCheckDamageList[0] as IMoveableEntity);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < _tempCheckDamageList.Count; i++)
                        {
                            var moveable = (_tempCheckDamageList[i] as IMoveableEntity);
                            var hitPos = (Position - moveable.Position);

                            if(OnClientPredictedProjectileDamaged != null)
                            {
                                OnClientPredictedProjectileDamaged(hitPos, _tempCheckDamageList[i], Owner);
                            }
                        }
                        // Penetrating projectiles keep flying after a hit.
                        if (!_weapon.IsPenetrating)
                        {
                            ClientExplodeProjectile(ProjectileExplodeCause.HitDamageable, CalculateNormalDirection());
                        }
                    }
                }

                //Check lifetime
                _timeLived += dt;
                // Example: an ExplodeTime of 3 with a WeaponForceScale of 1.5 expires after 2
                // seconds of flight.
                if (_timeLived >= WeaponInfo.ExplodeTime / GameInstance.Config.WeaponForceScale)
                {
                    _wallStuck = true;
                    ClientExplodeProjectile(ProjectileExplodeCause.Expired, CalculateNormalDirection());
                }
            }
        }

        /// <summary>
        /// Angle is in degrees here. An Angle of 90 gives the rotated FaceRight pointing opposite
        /// to that heading.
        /// </summary>
        public Vector2D CalculateNormalDirection()
        {
            return Vector2D.Rotate(FaceRight, Angle + 180);
        }

        /// <summary>
        /// Authoritative update. The checks run in order: stuck-target validity, stuck fuse, wall
        /// fuse, then forces, move, hits, wall impact and lifetime. Every path that ends the
        /// projectile despawns it and returns.
        /// </summary>
        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            if(_stuckEntity != null && _stuckID != _stuckEntity.NetworkID)
            {
                //Glitch: the stuck entity had its owner changed
                //Explode projectile
                ServerExplodeProjectile();
                return;
            }

            if (_stuckEntity != null)
            {
                //Project to latest position that's been updated
                //This will happen after the target entity is moved with the same server frame angle
                Position = _stuckEntity.Position;

                var stuckDamageable = _stuckEntity as IDamageable;
                var isStuckEntityDead = stuckDamageable == null ? false : !stuckDamageable.IsAlive;

                //Timer for stick weapon that sticks to a player
                _stickExplodeTimer -= dt;

                if (_stickExplodeTimer <= 0 || isStuckEntityDead)
                {
                    // The entity it rides takes direct damage with a fixed upward push of (0, 10).
                    // The radial pass then ignores that entity so it is not hit twice.
                    if (WeaponInfo.DamageRadius > 0)
                    {
                        // Damage is base × 2 for double × 4 for quad. For example, 50 becomes 400
                        // with both.
                        if (stuckDamageable != null)
                            stuckDamageable.ReceiveMessage(new DamageMessage(WeaponInfo.Damage * (_isDoubleDamage ? 2 : 1) * (Owner.QuadDamage ? 4 : 1), WeaponInfo.IsStun ? 1 : 0, GetHeat(), WeaponInfo.CanGib,
                                                                        Owner, this, KillWeaponInfo, new Vector2D(0, 10)));
                        Explode(Owner, WeaponInfo.DamageRadius, WeaponInfo.Damage, _stuckEntity as IDamageable, KillWeaponInfo);
                    }
                    ServerExplodeProjectile();
                }

                return;
            }
            else if (_wallStuck && !IsProximitySensor)
            {
                _stickExplodeTimer -= dt;

                if (_stickExplodeTimer <= 0)
                {
                    if (WeaponInfo.DamageRadius > 0)
                    {
                        Explode(Owner, WeaponInfo.DamageRadius, WeaponInfo.Damage, null, KillWeaponInfo);
                    }
                    ServerExplodeProjectile();
                }
                return;
            }

            //Apply force
            UpdateVelocity(dt);

            var oldPos = Position;
            var oldVel = _velocity;

            // Set to zero for near-zero velocity rather than normalizing a zero vector. It is the
            // direction of hit knockback.
            var nVelocity = _velocity.Normalized;
            if (MathUtils.ApproximatelyZero(_velocity.SquareMagnitude))
            {
                nVelocity = Vector2D.Zero;
            }

            //Stick to a wall
            var hitWall = false;
            // Starts as the heading and is replaced by Move's out normal, which is zero when
            // nothing was hit.
            var normal = _velocity.Normalized;

            // Wall-stuck projectiles that reach this point (proximity sensors) are not moved.
            if (!_wallStuck && Move(Velocity * dt, out bool bounced, out normal))
            {
                // A sticky projectile halts on the wall and skips this tick's hit check.
                if (WeaponInfo.IsSticky)
                {
                    _wallStuck = true;
                    _stickExplodeTimer = WeaponInfo.StickExplodeTime;
                    return;
                }
                else
                {
                    //Bounce off wall
                    hitWall = true;
                }
            }

            //Check for hits on players
            if ((WeaponInfo.IsClipping == false || (IsProximitySensor && _wallStuck)) && CheckDamage(oldPos, Position))
            {
                for (int i = 0; i < _tempCheckDamageList.Count; i++)
                {
                    IDamageable damageable = _tempCheckDamageList[i];

                    // A sticky projectile sticks to the first entity in the list and returns, so
                    // no other entity in the list is handled.
                    if (!_wallStuck && WeaponInfo.IsSticky)
                    {
                        //Stick to a player
                        _stickExplodeTimer = WeaponInfo.StickExplodeTime;
                        Stick(damageable as IMoveableEntity);

                        //Only count proximity sensor because it ticks down on its own
                        if (_weapon.WeaponTypeID != 0 && Owner != null)
                        {
                            Owner.TotalHits += 1;
                        }

                        return;
                    }
                    else
                    {
                        //Allow once per projectile with penetration
                        if (!WeaponInfo.IsPenetrating || !_tempHitList.Contains(damageable))
                        {
                            var horzKnockback = WeaponInfo.HitKnockback;
                            if (_isDoubleDamage) horzKnockback *= 2;

                            //Do damage
                            damageable.ReceiveMessage(new DamageMessage(WeaponInfo.Damage * (_isDoubleDamage ? 2 : 1) * (Owner.QuadDamage ? 4 : 1), WeaponInfo.IsStun ? 1 : 0,
                                                                    GetHeat(), WeaponInfo.CanGib,
                                                                    Owner, this, KillWeaponInfo, nVelocity * horzKnockback));
                            // Counts at most one hit per projectile, because the set is empty only
                            // before the first victim is added.
                            if (_tempHitList.Count == 0 && _weapon.WeaponTypeID != 0 && Owner != null)
                            {
                                Owner.TotalHits += 1;
                            }

                            _tempHitList.Add(damageable);

                            //Additional radial damage
                            if (WeaponInfo.DamageRadius > 0)
                            {
                                Explode(Owner, WeaponInfo.DamageRadius, WeaponInfo.Damage, damageable, KillWeaponInfo);
                            }
                        }

                        //Stop after hitting player unless penetration.
                        if (!WeaponInfo.IsPenetrating)
                        {
                            ServerExplodeProjectile();
                            return;
                        }
                    }
                }
            }

            // Wall impact for a non-sticky projectile: radial damage, then fragments, a flame
            // carpet or a single flame, then despawn.
            if (hitWall)
            {
                if (WeaponInfo.DamageRadius > 0)
                {
                    Explode(Owner, WeaponInfo.DamageRadius, WeaponInfo.Damage, null, KillWeaponInfo);
                }

                if (WeaponInfo.IsFragmenting)
                {
                    if (WeaponInfo.IsIncendiary)
                    {
                        Carpet(Position, normal);
                    }
                    else
                    {
                        Fragment(oldVel, normal);
                    }
                }
                else if (WeaponInfo.IsIncendiary)
                {
                    // A single flame is spawned only on a surface whose normal points upward.
                    if (normal.Y > 0)
                    {
                        if (_flameEntityTemplate == null)
                        {
                            throw new InvalidOperationException("Missing or invalid flame entity template reference");
                        }

                        SpawnFlame(Position);
                    }
                }
                ServerExplodeProjectile();
                return;
            }

            //Check lifetime
            _timeLived += dt;
            // Expiry in flight uses the same scaled ExplodeTime as the client.
            if (_timeLived >= _weapon.ExplodeTime / GameInstance.Config.WeaponForceScale)
            {
                if (WeaponInfo.DamageRadius > 0)
                {
                    Explode(Owner, WeaponInfo.DamageRadius, WeaponInfo.Damage, null, KillWeaponInfo);
                }

                if (WeaponInfo.IsFragmenting)
                {
                    //Only fragment, don't bother with incendiary.
                    if (!WeaponInfo.IsIncendiary)
                    {
                        // With no normal, the velocity is not reflected, so fragments continue
                        // along the last heading.
                        Fragment(oldVel, null);
                    }
                }
                ServerExplodeProjectile();
                return;
            }
        }

        /// <summary>
        /// Draws a yellow circle on the client and a red one on the server, labelled with the shot
        /// sequence, plus client flags.
        /// </summary>
        public override void DrawDebugOverlay()
        {
            base.DrawDebugOverlay();

            if (Context == GameContext.Client)
            {
                DebugDrawer.SetColor(1, 1, 0, 1);
            }
            else
            {
                DebugDrawer.SetColor(1, 0, 0, 1);
            }
            DebugDrawer.DrawCircle(Position.X, Position.Y, 0.25f);
            DebugDrawer.DrawLabel(Position.X + 0.25f, Position.Y + 0.25f, _shotSequence.ToString());

            if (Context == GameContext.Client)
            {
                DebugDrawer.DrawLabel(Position.X, Position.Y + 0.5f, "Exploded: " + _exploded.ToString());
                DebugDrawer.DrawLabel(Position.X, Position.Y + 0.75f, "Predicted: " + _isPredicted.ToString());
                DebugDrawer.DrawLabel(Position.X, Position.Y + 1.0f, "Waiting to despawn: " + _shouldDestroyOnDespawn);
            }
            DebugDrawer.SetColor(1, 1, 1, 1);
        }

        /// <summary>
        /// Two modes. With spin, the heading turns and the speed is kept, so gravity is not
        /// applied. Without spin, gravity and acceleration act on the velocity and torque turns
        /// only the Angle.
        /// </summary>
        private void UpdateVelocity(float dt)
        {
            //Left/right chance-based spin.  Does literally nothing without forceCurve set.

            if (MathUtils.NonZero(_spinTwist))
            {
                if (MathUtils.NonZero(WeaponInfo.ForceCurve))
                {
                    // Example: spin 0.02 and dt 1/60 grows the spin to about 0.02033. This growth
                    // makes the curve tighten the longer the projectile flies.
                    Angle += MathUtils.Sin(_spinTwist) * WeaponInfo.ForceCurve * MathUtils.Rad2Deg * 60f * dt;
                    _spinTwist += dt * _spinTwist;
                }
                else
                {
                    // Without ForceCurve, the spin is degrees per 1/60 s, so a spin of 2 turns 2
                    // degrees at a 60 Hz step.
                    Angle += _spinTwist * 60f * dt;
                }

                //Keep the velocity vector's magnitude the same, but change its direction
                //to align it with the new angle
                _currentSpeed = Velocity.Magnitude;

                if (MathUtils.NonZero(WeaponInfo.ForceAcceleration))
                {
                    // ForceAcceleration is a fractional change per second. For example, -0.5 with
                    // dt 1/60 scales the speed by about 0.9917.
                    _currentSpeed *= 1f + WeaponInfo.ForceAcceleration * dt;
                }

                // The velocity is rebuilt from Angle, so the heading follows the rotated angle
                // exactly.
                Velocity = Vector2D.Rotate(new Vector2D(_currentSpeed, 0), Angle);
            }
            else
            {
                //Apply gravity to the weapon based on weapon settings
                //This is the only force that can make a weapon curve forward
                if (MathUtils.NonZero(WeaponInfo.ForceGravity))
                {
                    // Gravity pulls toward negative Y and is scaled by WeaponForceScale, as the
                    // lifetime is.
                    Velocity += new Vector2D(0, -WeaponInfo.ForceGravity * GameInstance.Config.WeaponForceScale * dt);
                }

                //Apply air friction/resistance as a common forward acceleration
                if (MathUtils.NonZero(WeaponInfo.ForceAcceleration))
                {
                    Velocity = Velocity * (1f + WeaponInfo.ForceAcceleration * dt);
                }

                //Apply torque
                //Most weapons won't use this, but a few do, so to simulate them accurately
                //we need to apply this here.
                Angle += WeaponInfo.ForceRotation * dt;
            }

        }

        /// <summary>
        /// Raycasts from Position to Position + delta. On a hit, it moves 0.01 off the surface
        /// along the normal and reflects the velocity. It returns true when the projectile stops.
        /// NaN start or end positions return false without moving.
        /// </summary>
        private bool Move(Vector2D delta, out bool bounced, out Vector2D normal)
        {
            bounced = false;
            normal = Vector2D.Zero;

            Vector2D startPos = Position;
            Vector2D endPos = startPos + delta;
            if (float.IsNaN(startPos.X) || float.IsNaN(startPos.Y))
            {
                Logger.LogError("Projectile has NaN position! Failed to move");
                return false;
            }
            if (float.IsNaN(endPos.X) || float.IsNaN(endPos.Y))
            {
                Logger.LogError("Projectile has NaN endpos! Failed to move (delta: {0})", delta);
                return false;
            }

            //Did we hit the ground/a boxEntity?
            if (GameInstance.GameArena.Raycast(ref startPos, ref endPos, -65537, out RayHit2D hit))
            {
                // The small offset along the normal keeps the next raycast from starting inside
                // the surface.
                Position = hit.Point + hit.Normal * 0.01f;
                if (Vector2D.IsNaN(Position))
                {
                    Logger.LogError("Position became NaN! (hit point: {0}, hit normal: {1})", hit.Point, hit.Normal);
                }
                normal = hit.Normal;

                var oldVel = Velocity;
                //Bounce the grenade, then factor in its resistance 

                //Hit a wall, so we'll have to eventually explode or stick to that wall
                Velocity = Bounce(Velocity, hit.Normal, WeaponInfo.ForceBounce * 2);

                if (Vector2D.IsNaN(Velocity))
                {
                    Logger.LogError("Velocity became NaN! (incoming velocity: {0}, hit normal: {1})", oldVel, hit.Normal);
                }
                // Zero bounce means the projectile stops on the first contact.
                if (MathUtils.ApproximatelyZero(WeaponInfo.ForceBounce))
                {
                    Velocity = Vector2D.Zero;
                    return true;
                }
                else if (oldVel.SquareMagnitude >= MinBounceThresholdSqr)//Test coming in velocity
                {
                    bounced = true;
                }
            }
            else
            {
                Position = endPos;
            }

            // Also true after a glancing hit, because Bounce then returns a zero vector.
            return Velocity.Magnitude <= float.Epsilon;
        }

        private Vector2D Bounce(Vector2D velocity, Vector2D normal, float restitution)
        {
            // Computes v - 2(v·n)n scaled by restitution. Example: v (10, -10) with n (0, 1) gives
            // d = -10 and a result of (10, 10) × restitution.
            float d = Vector2D.Dot(velocity, normal);
            //Ignore glancing hits because ouch!
            if (MathUtils.ApproximatelyZero(d))
            {
                return Vector2D.Zero;
            }
            //Inverted but whatever
            return (normal * d * -2 + velocity) * restitution;
        }

        //Returns true if the projectile collided in any way with a legal entity
        private bool CheckDamage(Vector2D start, Vector2D end)
        {
            // Disables rewinding on the owner's own entity, rewinds the world by
            // _lagCompRewindTime when the owner is a client, and hitscans with a
            // ProjectileSize-wide ray. It then restores the world. Penetrating shots collect every
            // hit, while others snap the projectile to the first hit.
            bool bHit = false;

            // Cleared first so that callers never see hits from an earlier call, even when the
            // method returns early.
            _tempCheckDamageList.Clear();

            if(Owner == null)
            {
                Logger.LogError($"CheckDamage owner {nameof(Owner)} is null");
                return bHit;
            }

            if (GameInstance == null || Engine == null)
            {
                Logger.LogError("Projectile game/engine is null");
                return bHit;
            }

            //Disable rewinding on owner's character before rewinding other players since we shouldn't try
            //to rewind ourself
            if (Owner.ControlledEntity != null)
            {
                Owner.ControlledEntity.DisableRewinding = true;
            }

            //If projectile was spawned from a client (not the server...) enable lag compensation
            if (Owner.OwnerClient != null && Owner.ControlledEntity != null && _lagCompRewindTime > 0)
            {
                Engine.Rewind(Engine.NetworkTime - _lagCompRewindTime);
            }

            if (_weapon.IsPenetrating)
            {
                _rayHitList.Clear();
                GameInstance.CheckHitscanAll(start, end, WeaponInfo.ProjectileSize, false, _rayHitList, _hitscanFilter, Owner.Team);
                bHit = _rayHitList.Count > 0;
                for (int i = 0; i < _rayHitList.Count; i++)
                {
                    _tempCheckDamageList.Add(_rayHitList[i].HitCollider as IDamageable);
                }
            }
            else
            {
                bHit = GameInstance.CheckHitscan(start, end, WeaponInfo.ProjectileSize, false, out RayHit2D hit, _hitscanFilter, Owner.Team);
                if (bHit)
                {
                    // The projectile moves to the contact point, offset 0.01 along the hit normal.
                    Position = hit.Point + hit.Normal * 0.01f;
                    _tempCheckDamageList.Add(hit.HitCollider as IDamageable);
                }
            }

            // Restores the world state saved by the rewind above.
            if (Owner.OwnerClient != null)
            {
                Engine.Restore();
            }

            //Restore rewinding on character
            if (Owner.ControlledEntity != null)
            {
                Owner.ControlledEntity.DisableRewinding = false;
            }

            return bHit;
        }

        /// <summary>
        /// Accepts only living damageables that can take damage, are on another team and were not
        /// already hit by this projectile.
        /// </summary>
        private bool ProjectileHitscanFilter(ICollider collider, GameTeam team)
        {
            var damageable = collider as IDamageable;
            return damageable != null && damageable.IsAlive && damageable.CanTakeDamage &&
                !damageable.Team.Compare(team) && !_tempHitList.Contains(damageable);
        }

        /// <summary>
        /// Copies motion, delay and stick state from another projectile of the same shot. If that
        /// one already exploded, this one explodes with predictForce false, so the self-knockback
        /// is not applied a second time.
        /// </summary>
        public void CopyPredictedProjectile(ProjectileEntity other)
        {
            _fireTime = other._fireTime;

            //Kill it
            if (other._exploded)
            {
                ClientExplodeProjectile(ProjectileExplodeCause.Despawn, CalculateNormalDirection(), false);
            }

            //Copy state
            Position = other.Position;
            Velocity = other.Velocity;
            _timeLived = other._timeLived;
            SimDelayTime = other.SimDelayTime;
            SimDelayTweenPerFrame = other.SimDelayTweenPerFrame;
            SimDelayTweenTimeElapsed = other.SimDelayTweenTimeElapsed;
            _wallStuck = other._wallStuck;
            _stickExplodeTimer = other._stickExplodeTimer;
        }

        public void ClientExplodeProjectile(ProjectileExplodeCause cause, Vector2D hitNormal, bool predictForce = true, List<IDamageable> victims = null)
        {
            // The guard makes this a no-op after the first call in a life.
            if (_exploded) return;
            _exploded = true;

            //NOTE: we need to start the destroy timer locally so that predicted weapons stick for as long as they need to
            //in use for things like proximity sensors

            //Predict self explosion
            if (predictForce && Owner != null && Owner.IsOwner)
            {
                //The class "CharacterEntity" is hardcoded here, mental note that it should probably not be.
                CharacterEntity character = Owner.ControlledEntity as CharacterEntity;
                if (character != null)
                {
                    Vector2D pos = character.Position;
                    Vector2D dir = pos - Position;

                    var dist = dir.Magnitude;
                    if (dist <= WeaponInfo.DamageRadius)
                    {
                        
                        if (dist <= float.Epsilon)
                        {
                            // At zero distance the push direction defaults to straight up.
                            dir = new Vector2D(0, 1);
                        }
                        else
                        {
                            dir /= dist;
                        }

                        float alpha = 1 - dist / WeaponInfo.DamageRadius;
                        float horzKnockback = WeaponInfo.HitKnockback;

                        if (_isDoubleDamage)
                        {
                            horzKnockback *= 2;
                        }

                        Vector2D forcePush = dir * alpha * horzKnockback;
                        character.AddForce(forcePush);
                    }
                }
            }

            if (OnClientProjectileExploded != null)
            {
                OnClientProjectileExploded(cause, hitNormal);
            }

            //If this is the client's predicted projectile already destroyed, signal to delay detroy until despawn
            if (_isPredicted)
            {
                _stickExplodeTimer = 1f;//time in bg color state when it's "destroyed"
                return;
            }

            //If client already destroyed the predicted projectile, kill it right it
            if (_shouldDestroyOnPredict)
            {
                Destroy();
                OnDespawn();
                Dispose();
            }
            else
            {
                _shouldDestroyOnDespawn = true;
            }
        }

        /// <summary>
        /// Despawns through the server context so clients learn of the removal, then destroys the
        /// projectile locally.
        /// </summary>
        private void ServerExplodeProjectile()
        {
            Engine.ServerContext.Despawn(this);
            Destroy();
        }

        /// <summary>
        /// Before spawning, finds the nearest live flame of the same owner within half the template
        /// radius and replaces it at its own position. Example: a Radius of 2 replaces a flame 0.8
        /// away but not one 1.2 away.
        /// </summary>
        private void SpawnFlame(Vector2D pos)
        {
            //Find overlapping flame within certain radius, park it, and move it to replace new one
            _tempFlameList.Clear();
            GameInstance.GetEntitiesOfType<FlameEntity>(_tempFlameList);

            FlameEntity overlapping = null;
            var closestDist = float.PositiveInfinity;

            var rad = _flameEntityTemplate.Radius * 0.5f;
            if (_tempFlameList.Count > 0)
            {
                for (int i = 0; i < _tempFlameList.Count; i++)
                {
                    var entity = _tempFlameList[i];
                    if (entity.IsDestroyed)
                    {
                        continue;
                    }

                    if (entity.Owner != Owner)
                    {
                        continue;
                    }

                    // Squared distances avoid square roots. closestDist therefore also holds a
                    // squared value.
                    var distSqr = (entity.Position - pos).SquareMagnitude;
                    if (distSqr > rad * rad)
                    {
                        continue;
                    }

                    if (distSqr < closestDist)
                    {
                        closestDist = distSqr;
                        overlapping = entity;
                    }
                }
            }

            if (overlapping != null)
            {
                pos = overlapping.Position;
                Engine.ServerContext.Despawn(overlapping);
                overlapping.Destroy();
            }

            // The new flame credits the owner and KillWeaponInfo, so fragments credit the parent
            // weapon.
            FlameEntity fe = GameInstance.Instantiate(_flameEntityTemplate);
            fe.Position = pos;
            fe.Owner = Owner;
            fe.WeaponInfo = KillWeaponInfo;
            Engine.ServerContext.Spawn(fe);
        }

        protected float GetHeat()
        {
            // Only incendiary weapons carry heat.
            if (WeaponInfo.IsIncendiary == false)
            {
                return 0;
            }
            // Example: a ShootInterval of 0.25 is 4 shots per second, which gives a heat of 8.
            var heatPerSecond = 1f / WeaponInfo.ShootInterval;
            return heatPerSecond * 2f;
        }

        //
        // Detonation
        //

        protected void Detonate(BasePlayerController instigator, Weapon sourceWeapon)
        {
            // Chain detonation ends on projectiles that already exploded, because Explode sets
            // _hasExploded before it looks for neighbours.
            if (_hasExploded)
            {
                return;
            }

            // The reliable ordered message carries this projectile's network id to clients before
            // the despawn.
            var msg = Engine.ServerContext.BeginMessage((ushort)SybevanMessageType.DetonateProximityProjectile);
            msg.WriteUInt32(NetworkID.Value);
            Engine.ServerContext.EndMessage(msg, QoSChannel.ReliableOrdered);

            _hasExploded = true;
            // Without a source weapon, the projectile's own kill weapon is credited.
            if (sourceWeapon == null)
            {
                sourceWeapon = KillWeaponInfo;
            }

            if (WeaponInfo.DamageRadius > 0)
            {
                Explode(instigator, WeaponInfo.DamageRadius, WeaponInfo.Damage, null, sourceWeapon);
            }
            ServerExplodeProjectile();
        }

        //
        // Heat rocket
        //

        private void Carpet(Vector2D pos, Vector2D normal)
        {
            // Throws when the flame template cannot be resolved, before anything is spawned.
            FlameEntity template = Engine.EntityTable.FindByGUID<FlameEntity>(FlameEntityTemplate);
            if (template == null)
            {
                throw new InvalidOperationException("Missing or invalid flame entity template reference");
            }

            // The walk starts 0.5 off the impact along the original normal, not from the floor
            // hit.
            Vector2D position = pos + normal * 0.5f;
            // Rotates the normal by -90 degrees, so (0, 1) becomes (1, 0).
            Vector2D tangent = new Vector2D(normal.Y, -normal.X);
            Vector2D normal2 = normal;

            Vector2D start = pos;
            Vector2D end = pos + new Vector2D(0, -4f);

            // Probes 4 units straight down. With no floor there, no flames are spawned at all.
            if (GameInstance.GameArena.Raycast(ref start, ref end, -65537, out RayHit2D hit))
            {
                SpawnFlame(hit.Point);
                normal2 = hit.Normal;
                tangent = new Vector2D(normal2.Y, -normal2.X);
            }
            else
            {
                return;
            }


            // Walks both ways along the surface from the same start.
            WalkCarpet(template, position, tangent, normal2, 1f);
            WalkCarpet(template, position, tangent, normal2, -1f);
        }

        private void WalkCarpet(FlameEntity template, Vector2D cpos, Vector2D cdir, Vector2D cnorm, float dir)
        {
            // At most four 1-unit steps, so up to four flames per side. The walk stops at the
            // first step with no upward-facing floor within 4 units.
            for (int i = 0; i < 4; i++)
            {
                //Seek to right
                var endPos = cpos + cdir * dir;
                if (GameInstance.GameArena.Raycast(ref cpos, ref endPos, -65537, out RayHit2D hit))
                {
                    // When blocked by a wall, the walk continues from 0.5 off the wall along its
                    // tangent, which lets it climb corners.
                    cpos = hit.Point + hit.Normal * 0.5f;
                    cdir = new Vector2D(hit.Normal.Y, -hit.Normal.X);
                    cnorm = hit.Normal;
                }
                else
                {
                    cpos = endPos;
                }

                //Check for floor
                endPos = cpos + cnorm * -4f;
                // Requiring an upward normal keeps flames off ceilings and sheer walls.
                if (GameInstance.GameArena.Raycast(ref cpos, ref endPos, -65537, out hit) && hit.Normal.Y > 0)
                {
                    SpawnFlame(hit.Point);
                    cpos = hit.Point + hit.Normal * 0.5f;
                    cnorm = hit.Normal;
                    cdir = new Vector2D(cnorm.Y, -cnorm.X);
                }
                else
                {
                    break;
                }
            }
        }

        //
        // Cluster rocket
        //

        protected void Fragment(Vector2D velocity, Vector2D? normal)
        {
            // A ChildWeaponID of 0 means the weapon has no fragments.
            if (WeaponInfo.ChildWeaponID == 0)
            {
                return;
            }

            Weapon childWeapon = GameInstance.GameData.GetWeapon(WeaponInfo.ChildWeaponID);

            if (normal != null)
            {
                // Reflects the incoming velocity off the surface with no loss, so the fragments
                // fly away from it.
                velocity = Bounce(velocity, normal.Value, 1);
            }

            var dir = velocity.Normalized;
            var newVel = dir * childWeapon.Force;
            var tang = new Vector2D(dir.Y, -dir.X);

            // Only when the controller drives a CharacterEntity does each child get a fresh shot
            // id from GetNextShotID.
            CharacterEntity character = _instigator.ControlledEntity as CharacterEntity;

            //Fire fragments in seeded direction to make it deterministic
            _rng.SetSeed(((uint)ShotSequence) << 8);

            for (int i = 0; i < childWeapon.ShootAmount; i++)
            {
                var velA = (float)_rng.NextDouble() * FragmentRandomVelocity;
                var velT = ((float)_rng.NextDouble() * 2 - 1f) * FragmentRandomVelocity * 2;

                var velF = newVel + dir * velA + tang * velT;
                // Each child is a new instance of the same spawn template as this projectile.
                var child = GameInstance.Instantiate(Engine.EntityTable.FindBySpawnID(SpawnID) as ProjectileEntity);
                child.Position = Position;
                if (normal != null)
                {
                    // Offsets the spawn 0.1 along the normal so children do not start inside the
                    // surface.
                    child.Position += normal.Value * 0.1f;
                }
                child.SetWeaponInfo(childWeapon);
                child.ParentWeaponInfo = KillWeaponInfo;
                child.IsFragment = true;

                //if predicting, give child its own sequence; otherwise give it parent's 
                byte? fragmentSequence = character?.GetNextShotID();
                uint? sequenceNumber = fragmentSequence != null ? (uint)fragmentSequence.Value : (uint?)null;
                if (sequenceNumber.HasValue)
                {
                    child.ShotSequence = (byte)sequenceNumber;
                }
                // Children fire as predicted on the client and spawn normally on the server,
                // inheriting whether a character fired the parent.
                child.Fire(Owner, velF, (Context == GameContext.Client), _wasFiredByCharacter);
                child._isDoubleDamage = _isDoubleDamage;
            }
        }

        //
        // Explosion handling
        //

        protected void Explode(BasePlayerController instigator, float radius, float damage, IDamageable ignore, Weapon killWeapon)
        {
            // Linear falloff. Example: radius 5, damage 100 and distance 2 give an alpha of 0.6,
            // or 60 damage, which becomes 120 with double and 480 with quad as well. Afterwards,
            // other exploding projectiles in range are chain-detonated.
            _hasExploded = true;
            _tempExplodeList.Clear();
            GameInstance.GetEntitiesOfType<IDamageable, IMoveableEntity>(_tempExplodeList);
            for (int i = 0; i < _tempExplodeList.Count; i++)
            {
                if (_tempExplodeList[i] == ignore)
                {
                    continue;
                }

                if (!_tempExplodeList[i].IsAlive)
                {
                    continue;
                }

                if (!_tempExplodeList[i].CanTakeDamage)
                {
                    continue;
                }

                var pos = (_tempExplodeList[i] as IMoveableEntity).Position;
                var dir = pos - Position;

                //Explosions are by nature smooth, not exact, since they 
                //are used to "Round off"/like upgrade shots
                var dist = dir.Magnitude;
                if (dist > radius)
                {
                    continue;
                }

                // At zero distance this division is not usable, and the check below replaces the
                // direction with straight up.
                dir /= dist;

                float damageAlpha = 1 - dist / radius;
                float dmg = damageAlpha;

                float horzKnockback = WeaponInfo.HitKnockback;
                if (_isDoubleDamage)
                {
                    dmg *= 2;
                    horzKnockback *= 2;
                }
                if (_instigator.QuadDamage)
                    dmg *= 4;

                if (MathUtils.ApproximatelyZero(dist))
                {
                    dir = new Vector2D(0, 1);
                }

                Vector2D forcePush = dir.Normalized * damageAlpha * horzKnockback;
                // Stun and heat scale with the same alpha as damage, so a target at the edge of
                // the radius gets almost none.
                _tempExplodeList[i].ReceiveMessage(new DamageMessage
                {
                    Damage = (int)(damage * dmg),
                    StunFactor = WeaponInfo.IsStun ? damageAlpha : 0f,
                    Heat = GetHeat() * damageAlpha,
                    Projectile = this,
                    Instigator = instigator,
                    WeaponInfo = killWeapon,
                    ForcePush = forcePush
                });
            }

            // Only exploding weapons trigger neighbours, and only neighbours that are also
            // exploding weapons react.
            if (_weapon.IsExploding)
            {
                _tempChainExplodeList.Clear();
                GameInstance.GetEntitiesOfType<ProjectileEntity>(_tempChainExplodeList);
                for (int i = 0; i < _tempChainExplodeList.Count; i++)
                {
                    if (!_tempChainExplodeList[i]._weapon.IsExploding)
                    {
                        continue;
                    }

                    if (_tempChainExplodeList[i] == this)
                    {
                        continue;
                    }

                    var pos = _tempChainExplodeList[i].Position;
                    var dir = pos - Position;

                    // Compared with radius squared, consistent with the falloff radius above.
                    var dist = dir.SquareMagnitude;
                    if (dist > radius * radius)
                    {
                        continue;
                    }

                    _tempChainExplodeList[i].Detonate(instigator, killWeapon);
                }
            }
        }
       
        /// <summary>
        /// The projectile is placed at the entity's position on the next update, by either the
        /// client or the server path.
        /// </summary>
        public void Stick(IMoveableEntity entity)
        {
            _stuckEntity = entity;
            //Save to check if entity has become invalidated later
            _stuckID = entity.NetworkID;
        }

        public void SetWeaponInfo(Weapon info)
        {
            _weapon = info;
            if (_weapon == null)
            {
                Logger.LogError("Attempted to set null weapon for projectile");
            }
            // The visual is chosen by the weapon ID.
            VisualID = info.ID;
        }

        /// <summary>
        /// The angle is in degrees, and the spin defaults to 0.
        /// </summary>
        public void Fire(BasePlayerController instigator, float angle, float force, bool predicted, bool firedByCharacter)
        {
            Fire(instigator, angle, force, 0, predicted, firedByCharacter);
        }

        /// <summary>
        /// Requires SetWeaponInfo first and throws otherwise. It sets the velocity from the angle
        /// and force and records the start motion. Then it either spawns on the server with a
        /// lag-compensation time or registers as a predicted local copy.
        /// </summary>
        public void Fire(BasePlayerController instigator, float angle, float force, float spin, bool predicted, bool firedByCharacter)
        {
            if (_weapon == null)
            {
                throw new InvalidOperationException();
            }

            _instigator = instigator;
            _fireTime = GameInstance.Engine.NetworkTime;
            _velocity = Vector2D.Rotate(new Vector2D(1, 0), angle) * force;
            Angle = angle;
            _wasFiredByCharacter = firedByCharacter;

            _startPos = Position;
            _startVelocity = _velocity;
            _currentSpeed = force;

            //this is left/right spin
            if (MathUtils.NonZero(WeaponInfo.ForceCurve))
            {
                // With ForceCurve, the spin is random in (-π/64, π/64) and the spin argument is
                // ignored.
                _spinTwist = ((float)GameInstance.RNG.NextDouble() * 2 - 1) * MathUtils.PI / 64;
            }
            else
            {
                _spinTwist = spin;
            }

            _initialized = false;
            if (Context == GameContext.Server && !predicted)
            {
                //If the owner is a client, rewind to the point in time that we should expect it to have fired
                if (Owner.OwnerClient != null && Owner.ControlledEntity != null)
                {
                    // Example: 5 queued inputs against an average of 3 at 1/60 gives 0.0333 s.
                    // Adding a back time of 0.1 gives 0.1333 s, under the 0.3 cap.
                    var clientInputLag = (Owner.ControlledEntity.InputQueueCount - Owner.ControlledEntity.RewindAverageInputQueue);
                    var clientLag = clientInputLag * GameInstance.Timestep;
                    var backTime = Owner.ControlledEntity.RewindInterpolationBackTime;

                    _lagCompRewindTime = MathUtils.Clamp(clientLag + backTime, 0, MaxLagCompensation);
                }
                else
                {
                    _lagCompRewindTime = 0;
                }

                Engine.ServerContext.Spawn(this);
                _initialized = true;
            }
            else
            {
                // Any earlier predicted projectile with the same shot sequence is removed before
                // this one is registered.
                GameInstance.RemovePredictedProjectile(_shotSequence);
                GameInstance.RegisterPredictedProjectile(this);
                _initialized = true;
                _isPredicted = true;

                //To let newest projectiles reach the target faster
                SimDelayTweenPerFrame = 0;
                SimDelayTweenTimeElapsed = 0;
            }

            _timeLived = 0;
            _stickExplodeTimer = 0;
        }

        public void Fire(BasePlayerController instigator, Vector2D velocity, bool predicted, bool firedByCharacter)
        {
            Fire(instigator, velocity, 0, predicted, firedByCharacter);
        }

        /// <summary>
        /// Converts a velocity into an angle in degrees and a force. For example, (0, 10) becomes
        /// an angle of 90 and a force of 10.
        /// </summary>
        public void Fire(BasePlayerController instigator, Vector2D velocity, float spin, bool predicted, bool firedByCharacter)
        {
            //Convert velocity into an angle and force
            float angle = MathUtils.Atan2(velocity.Y, velocity.X) * MathUtils.Rad2Deg;

            Fire(instigator, angle, velocity.Magnitude, spin, predicted, firedByCharacter);
        }
    }
}
