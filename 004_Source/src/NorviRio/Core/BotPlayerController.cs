/*
 * Drives a computer-controlled player on the server. Each OnServerUpdate first reads the world:
 * targets through a decaying aggro table, nearest pickups, the own-team bomb capture point, bomb
 * carriers and hostile projectiles. The highest-scoring AITask then steers, and aiming and firing
 * run after it, all writing into the one PlayerInputState that GetInput hands out. Movement tasks
 * share one path: FindPath refills it from the Pathfinder at most once a second, and FollowPath
 * turns the current waypoint into thrust and strafe flags at most ten times a second. Most actions
 * are throttled by comparing Engine.NetworkTime with a stored timestamp. OnStart must run before
 * the first update, since it creates the aggro list, pathfinder, aim controller and task list.
 */
using NorviRio.Core.Pathfinding;
using Source.Core.WebServices.Data;
using System;
using System.Collections.Generic;
using Neon.Core;
using Neon.Core.GameEngine;
using NorviRio.Core.Utils;
using Neon.Core.Utils;

namespace NorviRio.Core
{
    public class BotPlayerController : BasePlayerController, ICustomNodeCostProvider
    {
        #region Constants

        // Aggro - adds priority to targeting entities
        private const float SENTRY_AGGRO_EASY = 3.0f;
        private const float SENTRY_AGGRO_MED = 4.0f;
        private const float SENTRY_AGGRO_HARD = 5.0f;

        /// <summary>
        /// UpdateAggro clamps each aggro entry to this value, and GetBaseAggro returns it outright
        /// for the opponent carrying the bomb, which puts that opponent level with a Hard sentry.
        /// </summary>
        private const float MAX_AGGRO = 5.0f;

        // Tasks Update Intervals
        private const float MINIMUM_FUEL_THRESHOLD = 0.80f;
        /// <summary>
        /// Intervals are seconds added to a stored Engine.NetworkTime stamp; an action runs again
        /// only once NetworkTime passes the stamp plus its interval.
        /// </summary>
        private const float INTERVAL_TARGET_SCAN = 0.5f;        // 0.5s   Scan for targets within range
        private const float INTERVAL_FIND_PATH = 1.0f;          // 1.0s   Pathfind towards target
        private const float INTERVAL_FOLLOW_PATH = 0.1f;        //0.10s   Move towards destination along path
        private const float INTERVAL_AIM_TARGET = 0.020f;       // 0.02s   Aim to destination
        private const float INTERVAL_FIRE_TARGET = 0.20f;       // 0.2s  Fire weapon to destroy target
        /// <summary>
        /// Also caps GetWeaponRange, so neither the firing range test nor the kiting radius in
        /// FollowPath can exceed 20m.
        /// </summary>
        private const float MAXIMUM_DISTANCE_CHASE = 20.0f;     // 20.0m  Stops chasing target
        private const float MAXIMUM_DISTANCE_FIRE = 20.0f;      // 20.0m  Stops firing at target
        private const float INTERVAL_SWITCH_WEAPON = 2.00f;     // 2.0s   Switch between primary & secondary
        private const float INTERVAL_MOVE_VERTICAL_CHANGE = 0.20f;      // 0.2s  Time between changing Y input THRUST
        private const float INTERVAL_MOVE_HORIZONTAL_CHANGE = 0.00f;      // 0.0s  Time between changing X input STRAFE
        private const float INTERVAL_ANGLE_TURN = 0.50f;        // 0.5s  Time between changing look angle
        /// <summary>
        /// Offsets and stopping distances smaller than this are snapped to zero in FollowPath, so
        /// the bot stops toggling strafe and thrust when it is almost on a waypoint.
        /// </summary>
        private const float DISTANCE_THRESHOLD = 0.2f;
        /// <summary>
        /// Kiting window: FollowPath shrinks its keep-away radius linearly from full weapon range
        /// to zero over this many seconds after a target change.
        /// </summary>
        private const float TARGET_RANGE_TIME_SCALER = 15f;
        /// <summary>
        /// Step of the forward projectile simulation in CheckProjectileArc; the same value is used
        /// as the target-switch margin in ScanTargets and as the unit of Strafe's re-roll delay.
        /// </summary>
        private const float PROJECTILE_ARC_SIM_DT = 0.25f;

        // Dodging
        private const float DODGE_PROJECTILE_SCAN_TIMER = 0.0f;
        /// <summary>
        /// A non-exploding projectile triggers a dodge within 1m; an exploding one within four
        /// times its damage radius, so a 2m blast radius triggers at 8m.
        /// </summary>
        private const float NON_EXPLOSIVE_AVOID_RADIUS = 1.0f;
        private const float EXPLOSIVE_AVOID_RADIUS_MULTIPLIER = 4f;

        /// <summary>
        /// The chase task disperses when at least 4 other players are within 20m, and keeps
        /// dispersing for 4s after the last crowded check; 4s is also the no-thrust wait after fuel
        /// runs out.
        /// </summary>
        private const float CROWD_DISPERSAL_DISTANCE = 20.0f;
        private const float CROWD_DISPERSAL_COUNT = 4.0f;
        private const float CROWD_DISPERSAL_TIME = 4.0f;

        /// <summary>
        /// UpdateBehaviorBasedOnLevel maps levels up to 20 to Easy, up to 50 to Medium, and above
        /// that to Hard.
        /// </summary>
        private const int EasyBehaviorMaxLevel = 20;
        private const int MediumBehaviorMaxLevel = 50;


        #endregion

        #region Members

        /// <summary>
        /// The single input snapshot the whole AI writes into; OnServerUpdate replaces it with a
        /// fresh object only in the Still/GameOver and Jumping modes.
        /// </summary>
        private PlayerInputState _input = new PlayerInputState();
        /// <summary>
        /// Waypoints of the current route; FindPath refills this list in place, and same-team bots
        /// read it in CalculateNodeCost.
        /// </summary>
        private List<PathWaypoint> _path = new List<PathWaypoint>();
        /// <summary>
        /// Detects the alive-to-dead transition so SelectRandomLoadout runs once per death rather
        /// than on every dead update.
        /// </summary>
        private bool _wasAlive;

        /// <summary>
        /// Reset sets this back to Medium, and UpdateBehaviorBasedOnLevel can overwrite it.
        /// </summary>
        private BotBehavior _behavior = BotBehavior.Medium;
        private BotData _botData;

        /// <summary>
        /// Index into _path of the waypoint being steered to; FollowPath advances it and FindPath
        /// re-derives it after each search.
        /// </summary>
        private int _currentNodeIndex;

        private Pathfinder _pathfinder;

        private IMoveableEntity _target; // target should not be A vector2, because it should be a moving enitty for kiting
        /// <summary>
        /// ScanTargets compares this with _target to detect a change, which restarts the kiting
        /// window through _lastTargetChange.
        /// </summary>
        private IMoveableEntity _previousTarget;
        /// <summary>
        /// Value-type entries: ScanTargets decays them by dt on each call, damage raises them, and
        /// both are capped at MAX_AGGRO.
        /// </summary>
        private List<TargetAggro> _aggro;   // list of entities to attack


        /// <summary>
        /// Per-action timestamps in Engine.NetworkTime seconds, zeroed in OnStart so every
        /// throttled action may run on the first update.
        /// </summary>
        private double _lastScanTime;
        private double _lastTargetChange;
        private double _lastPathfindTime;
        private double _lastFollowTime;
        private double _lastFireTime;
        private double _lastWeaponSwitch;
        private double _lastMoveUpChange;
        private double _lastMoveLeftChange;
        private double _lastMoveRightChange;
        private double _lastTurnChange;
        /// <summary>
        /// Network time until which thrust is suppressed after the fuel runs dry; any time already
        /// passed means no wait.
        /// </summary>
        private double _forceWaitRecharge;

        private List<PickupBase> _pickups;
        /// <summary>
        /// Cached nearest pickups; OnServerUpdate keeps a previous choice until it is destroyed or
        /// no pickup of that type remains, so the chosen pickup and its SlotManager registration
        /// don't change every update.
        /// </summary>
        private HealthPickup _closestHealthPickup;
        private ShieldPickup _closestShieldPickup;
        private BombPickup _closestBombPickup;
        private FuelCellPickup _closestFuelCellPickup;
        private PickupBase _closestPowerupPickup;

        /// <summary>
        /// Candidate behaviours; UpdateTasks re-scores all of them each update and runs only the
        /// winner.
        /// </summary>
        private List<AITask> _tasks;
        private AITask _activeTask;
        /// <summary>
        /// Strafe's random input re-roll: the time elapsed since the last roll and the delay before
        /// the next one.
        /// </summary>
        private float _buttonMashTimer;
        private float _buttonMashNext;

        /// <summary>
        /// Its P gain is set per difficulty on each update before UpdateAiming uses it.
        /// </summary>
        private AnglePIDController _aimController;
        private float _currentLookVelocity;
        /// <summary>
        /// Last valid aim angle in degrees; it is kept whenever a new computation yields NaN.
        /// </summary>
        private float _currentTargetLookAngle;

        private List<BombCapturePointEntity> _bombCapturePts = new List<BombCapturePointEntity>();
        /// <summary>
        /// Nearest capture point belonging to the bot's own team, recomputed every update and null
        /// if the team has none.
        /// </summary>
        private BombCapturePointEntity _nearestBombCap;
        /// <summary>
        /// The first character found carrying the bomb is stored in exactly one of these two
        /// fields, by team; the other stays null.
        /// </summary>
        private CharacterEntity _teammateWithBomb;
        private CharacterEntity _opponentWithBomb;

        private PathWaypoint _lastGoalWaypoint;
        /// <summary>
        /// Waypoint FollowPath last steered to; FindPath looks it up in a fresh path so the bot
        /// resumes rather than restarts the route.
        /// </summary>
        private PathWaypoint _targetNode;
        /// <summary>
        /// Random high-ground node the chase task heads to while it has no target or is dispersing.
        /// </summary>
        private GraphNode _highGroundTarget;

        private double _scanProjectileTimer;
        /// <summary>
        /// Dodge direction set by ScanProjectiles: X lies in [-1, 1] and points away from the
        /// projectile, Y is 1 to thrust up or 0.
        /// </summary>
        private Vector2D _dodgeVector;
        /// <summary>
        /// Seconds of dodging left; while it is positive the dodge task gets top priority.
        /// </summary>
        private float _dodgeTimer;

        /// <summary>
        /// Network time of the last crowded check; dispersal lasts CROWD_DISPERSAL_TIME beyond it.
        /// </summary>
        private double _disperseTimer;

        #endregion


        #region Properties

        public override bool IsHuman => false;

        /// <summary>
        /// The setter discards assignments; readiness comes only from OnStart setting _isReady.
        /// </summary>
        public override bool IsReady
        {
            get => _isReady;
            set { }
        }

        public BotBehavior Behavior
        {
            get => _behavior;
            set => _behavior = value;
        }

        public BotData SourceBot { get => _botData; set => _botData = value; }

        #endregion

        #region Overrides

        public override PlayerInputState GetInput()
        {
            return _input;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            // Clones as the concrete bot type and then casts; the result is null when CloneType is
            // not compatible with it.
            return base.CloneEntity<BotPlayerController>() as CloneType;
        }

        public override void Release()
        {
            // Hands this instance back to its object pool; OnStart re-creates the per-match state,
            // so a reused bot has to be started again.
            ObjectPool<BotPlayerController>.Return(this);
        }

        public override void Reset()
        {
            // Difficulty falls back to Medium here; the remaining AI state is re-created in
            // OnStart.
            _behavior = BotBehavior.Medium;
            base.Reset();
        }

        public override void OnStart()
        {
            base.OnStart();

            _aggro = new List<TargetAggro>();
            _pathfinder = new Pathfinder(GameInstance.GameArena.NavGraph);
            // Registering as a cost provider lets the pathfinder add CalculateNodeCost's
            // teammate-avoidance cost to the nodes it weighs.
            _pathfinder.RegisterNodeCostProvider(this);

            _aimController = new AnglePIDController(10.0f, 0.0f, 0.0f);
            _pickups = new List<PickupBase>();

            _isReady = true;

            // Initialize tasks
            _tasks = new List<AITask>
            {
                new AITask() { UpdateState = UpdateTaskChase,   UpdatePriority = GetTaskChasePriority, Name = "Chase" },
                new AITask() { UpdateState = UpdateTaskDodge,   UpdatePriority = GetTaskDodgePriority, ExitState = ExitTaskDodge, Name = "Dodge" },
                new AITask() { UpdateState = UpdateTaskGrabHealth,  UpdatePriority = GetTaskGrabHealthPriority, EnterState = EnterTaskGrabHealth, ExitState = ExitTaskGrabHealth, Name = "GrabHealth" },
                new AITask() { UpdateState = UpdateTaskGrabShield,  UpdatePriority = GetTaskGrabShieldPriority, EnterState = EnterTaskGrabShield, ExitState = ExitTaskGrabShield, Name = "GrabShield" },
                new AITask() { UpdateState = UpdateTaskGrabPowerup,  UpdatePriority = GetTaskGrabPowerupPriority, EnterState = EnterTaskGrabPowerup, ExitState = ExitTaskGrabPowerup, Name = "GrabPowerup" },
                new AITask() { UpdateState = UpdateTaskGrabBomb,  UpdatePriority = GetTaskGrabBombPriority, Name = "GrabBomb" },
                new AITask() { UpdateState = UpdateTaskGrabFuelCell,  UpdatePriority = GetTaskGrabFuelCellPriority, Name = "GrabFuelCell" },
                new AITask() { UpdateState = UpdateTaskScoreBomb,  UpdatePriority = GetTaskScoreBombPriority, Name = "ScoreBomb" },
                new AITask() { UpdateState = UpdateTaskEscortBomb,  UpdatePriority = GetTaskEscortBombPriority, Name = "EscortBomb" },
            };

            // Chase starts active; it has no EnterState, so the invoke does nothing for it.
            _activeTask = _tasks[0];
            _activeTask.EnterState?.Invoke();

            _highGroundTarget = null;
            _lastScanTime = 0.0;
            _lastFollowTime = 0.0;
            _lastPathfindTime = 0.0;
            _lastFireTime = 0.0;
            _lastMoveLeftChange = 0.0;
            _lastMoveRightChange = 0.0;
            _lastMoveUpChange = 0.0;
            _lastTargetChange = 0.0;
            _lastTurnChange = 0.0;
            _lastWeaponSwitch = 0.0;
            _buttonMashTimer = 0.0f;

            _forceWaitRecharge = 0.0;
            _scanProjectileTimer = 0.0f;
            _disperseTimer = 0.0;
            _dodgeTimer = 0.0f;

            _path.Clear();

            _currentNodeIndex = 0;
            _target = null;
            _previousTarget = null;
            _closestHealthPickup = null;
            _closestBombPickup = null;
            _closestShieldPickup = null;
            _closestFuelCellPickup = null;
            _closestPowerupPickup = null;
            _teammateWithBomb = null;

            _nearestBombCap = null;
        }

        public override void Control(IPlayableEntity entity)
        {
            base.Control(entity);

            // Damage to the controlled entity feeds its instigator into the aggro table;
            // EndControl removes this handler.
            if (entity is IDamageable)
            {
                (entity as IDamageable).OnTookDamage += OnCharacterTookDamage;
            }
        }

        public override void EndControl()
        {
            // Unsubscribes before base.EndControl, while ControlledEntity still refers to the
            // entity that was subscribed.
            if (ControlledEntity is IDamageable)
            {
                (ControlledEntity as IDamageable).OnTookDamage -= OnCharacterTookDamage;
            }

            base.EndControl();
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // Frames with no elapsed time skip the AI entirely; the base update has already run.
            if (MathUtils.ApproximatelyZero(dt))
            {
                return;
            }

            // Reset things that are important for staying alive
            if (ControlledEntity == null)
            {
                // Without a body, the active task is exited (releasing any pickup slot it holds),
                // the target's slot is released, and the timers are zeroed so a new body can scan,
                // path and follow at once.
                _activeTask?.ExitState?.Invoke();
                _activeTask = null;
                SetTarget(null);
                _previousTarget = null;
                _lastTargetChange = 0.0;
                _lastFollowTime = 0.0;
                _lastPathfindTime = 0.0;
                _lastScanTime = 0.0;
                return;
            }

            // A ghosted character's input is left exactly as it was.
            if (ControlledEntity is CharacterEntity && (ControlledEntity as CharacterEntity).IsGhosted)
            {
                return;
            }

            if (ControlledEntity is IDamageable && !(ControlledEntity as IDamageable).IsAlive)
            {
                // Runs once per death, because _wasAlive is cleared below and set again only while
                // the bot is alive.
                if (_wasAlive)
                {
                    SelectRandomLoadout();
                }

                // All controls are released and the task is dropped, so a dead body sends no input
                // and the next alive update picks a task from scratch.
                _input.Fire = false;
                _input.MoveLeft = false;
                _input.MoveRight = false;
                _input.MoveUp = false;
                _input.MoveDown = false;
                _input.IsSecondary = false;
                _input.Dodge = false;
                _input.Angle = 0.0f;
                _wasAlive = false;
                _activeTask?.ExitState?.Invoke();
                _activeTask = null;
                SetTarget(null);
                return;
            }

            // Cut the AI processing time if these cases are met
            // To be used for a boss battle for instance
            if (_behavior == BotBehavior.Still || GameInstance.GameMode.State == GameState.GameOver)
            {
                // A fresh input carrying only the current facing, so the entity holds still and
                // keeps its angle.
                _input = new PlayerInputState();
                _input.Angle = ControlledEntity.Angle;
                return;
            }
            else if (_behavior == BotBehavior.Jumping)
            {
                // Thrust is held for the first second of each two-second cycle: NetworkTime 6.3
                // gives m = 0.3, held; 5.4 gives m = 1.4, released.
                var m = (Engine.NetworkTime % 2.0);
                _input = new PlayerInputState();
                _input.MoveUp = m <= 1.0;
                return;
            }
            else if (_behavior == BotBehavior.Easy || _behavior == BotBehavior.Tutorial)
            {
                // A higher P turns the aim faster: 20 for Easy and Tutorial, 25 for Medium, 30 for
                // Hard; any other behaviour keeps the previous gains.
                _aimController.P = 20.0f;
                _aimController.I = 0.0f;
            }
            else if (_behavior == BotBehavior.Medium)
            {
                _aimController.P = 25.0f;
                _aimController.I = 0.0f;
            }
            else if (_behavior == BotBehavior.Hard)
            {
                _aimController.P = 30.0f;
                _aimController.I = 0.0f;
            }

            if (CanUsePerk())
            {
                var perk = UsePerk();
                if (ControlledEntity is CharacterEntity)
                {
                    (ControlledEntity as CharacterEntity).ApplyPerk(perk);
                }
            }

            _wasAlive = true;

            // A cheat override replaces scanning, but only when it points at a player on another
            // team; it assigns _target directly rather than through SetTarget.
            var ptoverride = GameInstance.Cheats.BotTargetOverride.Get();
            if (ptoverride != null && !CompareTeam(ptoverride))
            {
                _target = ptoverride.ControlledEntity;
            }
            else
            {
                // Scan for targets within range
                ScanTargets(dt);
            }

            // Pickups are gathered fresh each update, and GetClosestPickup searches this list.
            _pickups.Clear();
            GameInstance.GetEntitiesOfType<PickupBase>(_pickups);

            _bombCapturePts.Clear();
            GameInstance.GetEntitiesOfType<BombCapturePointEntity>(_bombCapturePts);
            _nearestBombCap = null;
            // Picks the nearest own-team capture point by squared distance.
            float foundMin = float.PositiveInfinity;
            for (int i = 0; i < _bombCapturePts.Count; ++i)
            {
                if (!CompareTeam(_bombCapturePts[i].Team))
                {
                    continue;
                }

                var sqrDist = (_bombCapturePts[i].Position - ControlledEntity.Position).SquareMagnitude;
                if (sqrDist < foundMin)
                {
                    foundMin = sqrDist;
                    _nearestBombCap = _bombCapturePts[i];
                }
            }

            _teammateWithBomb = null;
            _opponentWithBomb = null;
            // The loop stops at the first carrier found, so at most one of the two bomb fields is
            // set.
            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                var player = GameInstance.Players[i];
                var character = player.ControlledEntity as CharacterEntity;
                if (character != null && character.IsCarryingBomb)
                {
                    if (CompareTeam(player))
                    {
                        _teammateWithBomb = character;
                    }
                    else
                    {
                        _opponentWithBomb = character;
                    }
                    break;
                }
            }

            // A cached pickup is replaced only when it is null, destroyed, or no pickup of that
            // type exists now; a closer pickup of the same type does not displace a live cached
            // one.
            var curHealth = GetClosestPickup(typeof(HealthPickup)) as HealthPickup;
            if (_closestHealthPickup == null || _closestHealthPickup.IsDestroyed || curHealth == null)
            {
                _closestHealthPickup = curHealth;
            }

            var curShield = GetClosestPickup(typeof(ShieldPickup)) as ShieldPickup;
            if (_closestShieldPickup == null || _closestShieldPickup.IsDestroyed || curShield == null)
            {
                _closestShieldPickup = curShield;
            }

            var curBomb = GetClosestPickup(typeof(BombPickup)) as BombPickup;
            if (_closestBombPickup == null || _closestBombPickup.IsDestroyed || curBomb == null)
            {
                _closestBombPickup = curBomb;
            }

            var curCell = GetClosestPickup(typeof(FuelCellPickup)) as FuelCellPickup;
            if (_closestFuelCellPickup == null || _closestFuelCellPickup.IsDestroyed || curCell == null)
            {
                _closestFuelCellPickup = curCell;
            }

            var curInvis = GetClosestPickup(typeof(InvisibilityPickup));
            var curDoubleDamage = GetClosestPickup(typeof(DoubleDamagePickup));
            // Double damage is preferred, with invisibility as the fallback.
            var curPower = (curDoubleDamage != null) ? curDoubleDamage : curInvis;
            if (_closestPowerupPickup == null || _closestPowerupPickup.IsDestroyed || curPower == null)
            {
                _closestPowerupPickup = curPower;
            }

            // Tasks set movement first; aiming reads MoveLeft and MoveRight when there is no
            // target, firing uses the target chosen above, and ScanProjectiles arms a dodge that
            // UpdateTasks picks up on the next update.
            UpdateTasks(dt);
            UpdateAiming(dt);
            UpdateFiring(dt);
            ScanProjectiles(dt);

            // Force the bot to wait to recharge before thrusting again
            if (Engine.NetworkTime < _forceWaitRecharge)
            {
                // Applied after the tasks have run, so no task can thrust during the wait.
                _input.MoveUp = false;
            }
            else if (GetCurrentFuelPercent() < float.Epsilon)
            {
                // Empty fuel starts a 4s no-thrust wait, using CROWD_DISPERSAL_TIME's value, from
                // the next update on; bodies that aren't IFlyingEntity report 0 fuel, so they
                // re-enter this wait each time it lapses.
                _forceWaitRecharge = Engine.NetworkTime + CROWD_DISPERSAL_TIME;
            }
        }

        private void ScanProjectiles(float dt)
        {
            var moveableChar = (ControlledEntity as CharacterEntity);
            // Scans whenever time has advanced since the last scan and no dodge is running; a body
            // that isn't a CharacterEntity able to dodge is not scanned for.
            if (Engine.NetworkTime - _scanProjectileTimer > 0.0 && _dodgeTimer <= 0.0f && moveableChar != null && moveableChar.CanDodge)
            {
                _scanProjectileTimer = Engine.NetworkTime;

                float toNearestProjSqrDist;
                var nearestProj = GetNearestProjectile(out toNearestProjSqrDist);
                if (nearestProj != null)
                {
                    // An exploding shot with DamageRadius 1.5 gives a 6m radius and a plain shot
                    // 1m; the test compares squared distances, so the square root is taken only
                    // once a dodge is due.
                    float avoidRadius = (nearestProj.WeaponInfo.IsExploding ? nearestProj.WeaponInfo.DamageRadius * EXPLOSIVE_AVOID_RADIUS_MULTIPLIER : NON_EXPLOSIVE_AVOID_RADIUS);
                    if (toNearestProjSqrDist < avoidRadius * avoidRadius)
                    {
                        var dist = MathUtils.Sqrt(toNearestProjSqrDist);
                        var dodge = new Vector2D(0.0f, 1.0f);
                        if (dist > float.Epsilon)
                        {
                            // X is the horizontal part of the unit vector from the projectile to
                            // the bot, so it points away: a bot 0.6 to the right of a projectile
                            // 1m away gets X = 0.6 and strafes right.
                            dodge.X = (ControlledEntity.Position.X - nearestProj.Position.X) / dist;
                            // The bot thrusts up unless the projectile is at least 1m above it: a
                            // shot 0.5m above, or any shot below, gives Y = 1.
                            if (nearestProj.Position.Y - ControlledEntity.Position.Y < NON_EXPLOSIVE_AVOID_RADIUS)
                            {
                                dodge.Y = 1.0f;
                            }
                            else
                            {
                                dodge.Y = 0.0f;
                            }
                        }
                        else
                        {
                            // With the projectile on top of the bot no direction exists, so each
                            // axis is drawn at random from [-1, 1].
                            dodge.X = (float)GameInstance.RNG.NextDouble() * 2.0f - 1.0f;
                            dodge.Y = (float)GameInstance.RNG.NextDouble() * 2.0f - 1.0f;
                        }

                        _dodgeVector = dodge;
                        // Half a second of dodging; GetTaskDodgePriority reads this timer.
                        _dodgeTimer = 0.5f;
                    }
                }
            }
        }

        private void UpdateAiming(float dt)
        {
            if (ControlledEntity is IWeaponHolder)
            {
                // Launch angle based on projectile speed, position, target position
                var weapon = (ControlledEntity as IWeaponHolder).EquippedWeaponInfo;
                var targetLookAngle = _currentTargetLookAngle;

                // For now, only calculate launch angle towards target
                if (_target != null)
                {
                    // Inaccuracy grows with both speeds squared and with distance squared: target
                    // speed 5, own speed 0 and 10m away give 1 + 25 * 0.02 + 100 * 0.01 = 2.5,
                    // times 0.75 on Medium = 1.875.
                    var vv = (_target.Velocity.SquareMagnitude + ControlledEntity.Velocity.SquareMagnitude) * INTERVAL_AIM_TARGET;
                    var sqrDist = (_target.Position - ControlledEntity.Position).SquareMagnitude;
                    var vx = sqrDist * 0.01f;
                    var inaccuracy = 1.0f + vv + vx;

                    if (_behavior == BotBehavior.Easy || _behavior == BotBehavior.Tutorial)
                    {
                        inaccuracy *= 1.0f;
                    }
                    else if (_behavior == BotBehavior.Medium)
                    {
                        inaccuracy *= 0.75f;
                    }
                    else if (_behavior == BotBehavior.Hard)
                    {
                        inaccuracy *= 0.5f;
                    }

                    // A deterministic wobble from NetworkTime with each axis in [-1, 1], scaled by
                    // inaccuracy; the two different frequencies keep the offset moving in two
                    // dimensions.
                    var errorOffset = new Vector2D((float)Math.Sin(Engine.NetworkTime * 1.5), (float)Math.Cos(Engine.NetworkTime * 2.0));
                    errorOffset *= inaccuracy;

                    // Aims at the offset point while leading the target's velocity; GetLaunchAngle
                    // writes an angle even when it reports failure.
                    GetLaunchAngle(_target.Position + errorOffset, _target.Velocity, weapon.Force, weapon.ForceGravity, out targetLookAngle);
                }
                else
                {
                    // Without a target the bot faces its strafe direction (180 for left, 0 for
                    // right) or keeps its angle, and it re-evaluates this at most every
                    // INTERVAL_ANGLE_TURN.
                    float thrustAngle = _input.Angle;
                    if (_input.MoveLeft)
                    {
                        thrustAngle = 180.0f;
                    }
                    else if (_input.MoveRight)
                    {
                        thrustAngle = 0.0f;
                    }

                    if (Engine.NetworkTime >= _lastTurnChange + INTERVAL_ANGLE_TURN)
                    {
                        _lastTurnChange = Engine.NetworkTime;
                        targetLookAngle = thrustAngle;
                    }
                }

                // Remember last angle so we don't have erratic movement
                if (!float.IsNaN(targetLookAngle))
                {
                    _currentTargetLookAngle = targetLookAngle;
                }

                // Adjust look angle to target angle
                _currentLookVelocity = MathUtils.Clamp(_aimController.Compute(_input.Angle, _currentTargetLookAngle, dt), -360.0f, 360.0f);
                // The controller output is clamped to ±360 degrees per second and integrated over
                // dt, so one 0.02s step turns at most 7.2 degrees.
                _input.Angle += _currentLookVelocity * dt;
                _input.Angle = MathUtils.WrapAngle(_input.Angle);
            }
        }

        private void UpdateFiring(float dt)
        {
            // Decisions are made at most every 0.2s; between them _input.Fire keeps its last
            // value.
            if (Engine.NetworkTime < _lastFireTime + INTERVAL_FIRE_TARGET)
            {
                return;
            }

            _lastFireTime = Engine.NetworkTime;

            var weapon = (ControlledEntity as IWeaponHolder).EquippedWeaponInfo;
            // Quiet bots don't fire, and with no target the fire button is released.
            if (_target != null && _behavior != BotBehavior.Quiet)
            {
                // Mark for death
                if (_behavior == BotBehavior.Tutorial)
                {
                    // Tutorial bots hold fire within 3m, at targets that aren't damageable, and
                    // once the target is below half health.
                    var damagee = _target as IDamageable;
                    var sqrDist = (_target.Position - ControlledEntity.Position).SquareMagnitude;
                    if (sqrDist < 3 * 3 || damagee == null || damagee.HealthPercent < 0.50f)
                    {
                        _input.Fire = false;
                        return;
                    }
                }

                var character = ControlledEntity as CharacterEntity;
                // A bomb carrier is switched back to its primary weapon, and the switch time is
                // stamped.
                if (character.IsCarryingBomb && _input.IsSecondary)
                {
                    _input.IsSecondary = false;
                    _lastWeaponSwitch = Engine.NetworkTime;
                }
                else if ((ControlledEntity is CharacterEntity) && Engine.NetworkTime > _lastWeaponSwitch + INTERVAL_SWITCH_WEAPON && !character.IsCarryingBomb)
                {
                    // Moving to the secondary needs an empty primary, a loaded secondary and a 10%
                    // roll, checked at most every 2s.
                    if (!_input.IsSecondary && character.SecondaryWeaponContext.AmmoRemaining > 0 && character.PrimaryWeaponContext.AmmoRemaining == 0 && GameInstance.RNG.NextDouble() > 0.9f)
                    {
                        _input.IsSecondary = true;
                        _lastWeaponSwitch = Engine.NetworkTime;
                    }
                    else if (_input.IsSecondary && character.PrimaryWeaponContext.AmmoRemaining > 0)
                    {
                        // Back to the primary when the secondary is fully charged or empty, or on
                        // a 25% roll.
                        if (character.SecondaryWeaponContext.ChargeAmount >= 1.0f || character.SecondaryWeaponContext.AmmoRemaining == 0 || GameInstance.RNG.NextDouble() > 0.75f)
                        {
                            _input.IsSecondary = false;
                            _lastWeaponSwitch = Engine.NetworkTime;
                        }
                    }
                }

                var weaponRange = GetWeaponRange();
                var targetDist = (ControlledEntity.Position - _target.Position).Magnitude;
                int ammoRemaining = (_input.IsSecondary) ? character.SecondaryWeaponContext.AmmoRemaining : character.PrimaryWeaponContext.AmmoRemaining;
                // Holds fire for 0.5s (a quarter of the switch interval) after any switch, beyond
                // weapon range, or with the current weapon empty; otherwise it fires only if the
                // simulated arc from the body's actual angle, not _input.Angle, passes within 2m
                // of the target.
                if (Engine.NetworkTime < _lastWeaponSwitch + INTERVAL_SWITCH_WEAPON / 4 || targetDist > weaponRange || ammoRemaining == 0)
                {
                    _input.Fire = false;
                }
                else
                {
                    // Fire only when the projectile arc reaches the target
                    _input.Fire = CheckProjectileArc(ControlledEntity.Angle, weapon.Force, weapon.ForceGravity, weapon.ExplodeTime, _target.Position, 2.0f);
                }
            }
            else
            {
                _input.Fire = false;
            }
        }

        public override void DrawDebugOverlay()
        {
            base.DrawDebugOverlay();

            if (ControlledEntity == null || _activeTask == null)
            {
                return;
            }

            // Drawn only on the client: a label with the active task and the equipped slot, then
            // the path, with waypoints up to _currentNodeIndex opaque and later ones half
            // transparent.
            if (Context == GameContext.Client)
            {
                lock (_activeTask)
                {
                    DebugDrawer.SetColor(1.0f, 1.0f, 0.0f, 1.0f);

                    if (_activeTask != null)
                    {
                        DebugDrawer.DrawLabel(ControlledEntity.Position.X + 0.65f, ControlledEntity.Position.Y + 3, _activeTask.Name);
                    }
                    else if (_target == null)
                    {
                        DebugDrawer.DrawLabel(ControlledEntity.Position.X + 0.65f, ControlledEntity.Position.Y + 3, "NO TARGET " + _aggro.Count);
                    }

                    DebugDrawer.DrawLabel(ControlledEntity.Position.X + 0.65f, ControlledEntity.Position.Y + 2, _input.IsSecondary ? "SECONDARY" : "PRIMARY");

                    // DEBUG DRAW
                    if (_path.Count > 0)
                    {
                        var prevPos = _path[0].Position;

                        for (int i = 1; i < _path.Count; ++i)
                        {
                            var curPos = _path[i].Position;

                            if (i <= _currentNodeIndex)
                            {
                                DebugDrawer.SetColor(0.0f, 1.0f, 0.0f, 1.0f);
                            }
                            else
                            {
                                DebugDrawer.SetColor(0.0f, 1.0f, 0.0f, 0.5f);
                            }
                            DebugDrawer.DrawLine(prevPos.X, prevPos.Y, curPos.X, curPos.Y);
                            DebugDrawer.DrawLabel(prevPos.X, prevPos.Y, "Waypt" + (i - 1));
                            if (i == _path.Count - 1)
                            {
                                DebugDrawer.SetColor(1.0f, 1.0f, 0.0f, 1.0f);
                                DebugDrawer.DrawLabel(curPos.X, curPos.Y, "FINAL WAYPT");
                            }
                            else
                            {
                                DebugDrawer.DrawLabel(curPos.X, curPos.Y, "Waypt" + i);
                            }

                            prevPos = curPos;
                        }

                        // Node to go to
                        if (_currentNodeIndex >= 0 && _currentNodeIndex < _path.Count)
                        {
                            // A white line from the body to the waypoint it is currently steering
                            // to.
                            prevPos = ControlledEntity.Position;
                            var curPos = _path[_currentNodeIndex].Position;
                            DebugDrawer.SetColor(1.0f, 1.0f, 1.0f, 1.0f);
                            DebugDrawer.DrawLine(prevPos.X, prevPos.Y, curPos.X, curPos.Y);
                        }
                    }
                }

                if (ControlledEntity is IWeaponHolder)
                {
                    var weapon = (ControlledEntity as IWeaponHolder).EquippedWeaponInfo;
                    var targetLookAngle = ControlledEntity.Angle;
                    // The arc is drawn at the body's actual angle, the same angle UpdateFiring
                    // tests.
                    DebugProjectileArc(weapon.Force, weapon.ForceGravity, targetLookAngle);
                }
            }
        }

        public void UpdateBehaviorBasedOnLevel()
        {
            // LevelID 35 is above 20 but at most 50, so it gets Medium.
            if (LevelID <= EasyBehaviorMaxLevel)
            {
                _behavior = BotBehavior.Easy;
            }
            else if (LevelID <= MediumBehaviorMaxLevel)
            {
                _behavior = BotBehavior.Medium;
            }
            else
            {
                _behavior = BotBehavior.Hard;
            }
        }

        public void EnableTask(AITask task)
        {
            // Adds a task once by reference; UpdateTasks scores it from the next update on.
            if (!_tasks.Contains(task))
            {
                _tasks.Add(task);
            }
        }

        #endregion

        #region Task Attempt Teammate Avoid

        /// <summary>
        /// Adds 100 for each waypoint, in each same-team bot's path, that lies within 10m of the
        /// node; a node near three such waypoints costs 300 extra, which makes routes close to
        /// teammates' routes costlier.
        /// </summary>
        public float CalculateNodeCost(GraphNode node)
        {
            float cost = 0.0f;
            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                // Only BotPlayerController players carry a _path to compare against.
                if ((GameInstance.Players[i] is BotPlayerController) == false)
                {
                    continue;
                }

                var bot = (BotPlayerController)GameInstance.Players[i];
                if (bot == this)
                {
                    continue;
                }

                if (!bot.CompareTeam(this))
                {
                    continue;
                }

                if (bot._path != null)
                {
                    cost += ComparePathCost(node, bot._path);
                }
            }

            return cost;
        }

        private float ComparePathCost(GraphNode node, List<PathWaypoint> path)
        {
            float cost = 0.0f;

            for (int j = 0; j < path.Count; ++j)
            {
                var sqrDist = (node.Position - path[j].Position).SquareMagnitude;
                // A squared distance under 10 * 10 means within 10 units, and each waypoint counts
                // separately.
                if (sqrDist < 10 * 10)
                {
                    cost += 100.0f;
                }
            }

            return cost;
        }

        #endregion

        #region Task Dodge

        private void UpdateTaskDodge(float dt)
        {
            // Strafes left for X below 0.1, right for X above 0.1, and neither at exactly 0.1; it
            // thrusts while Y is above 0.1.
            _input.MoveLeft = _dodgeVector.X < 0.1f;
            _input.MoveRight = _dodgeVector.X > 0.1f;
            _input.MoveUp = _dodgeVector.Y > 0.1f;
            _input.Dodge = true;
            // The countdown ends the task: once the timer is no longer positive the priority drops
            // to 0, UpdateTasks switches away, and ExitTaskDodge releases Dodge.
            _dodgeTimer -= dt;
        }

        private void ExitTaskDodge()
        {
            _input.Dodge = false;
        }

        private float GetTaskDodgePriority()
        {
            // 9999 outranks every other built-in task's score, so a dodge interrupts anything they
            // are doing.
            return _dodgeTimer > 0.0f ? 9999f : 0.0f;
        }
        #endregion

        #region Task Chase Target

        private void UpdateTaskChase(float dt)
        {
            Vector2D targetPos = new Vector2D();

            // Check if near other players and disperse if more than 4 players
            {
                // Counts other players with a body within 20m, regardless of team; four or more
                // restart the dispersal window.
                int nearbyPlayers = 0;
                for (int i = 0; i < GameInstance.Players.Count; ++i)
                {
                    var player = GameInstance.Players[i];
                    if (player == this)
                        continue;

                    if (player.ControlledEntity != null)
                    {
                        var dist = (player.ControlledEntity.Position - ControlledEntity.Position).SquareMagnitude;
                        if (dist < CROWD_DISPERSAL_DISTANCE * CROWD_DISPERSAL_DISTANCE)
                        {
                            nearbyPlayers++;
                        }
                    }
                }

                if (nearbyPlayers >= CROWD_DISPERSAL_COUNT)
                {
                    _disperseTimer = Engine.NetworkTime;
                }
            }

            // Go to high ground if no targets
            bool dispersing = Engine.NetworkTime <= _disperseTimer + CROWD_DISPERSAL_TIME;
            // With no target, or for 4s after a crowded check, the bot wanders between random
            // high-ground nodes; with no such nodes it does no pathing here.
            if (_target == null || dispersing)
            {
                if (_pathfinder.HighGroundNodes.Count > 0)
                {
                    // A new random node is picked once the current one is within 1m, so the bot
                    // hops from one high point to the next.
                    if (_highGroundTarget == null || (_highGroundTarget.Position - ControlledEntity.Position).SquareMagnitude < 1.0f)
                    {
                        _highGroundTarget = _pathfinder.HighGroundNodes[GameInstance.RNG.Next(0, _pathfinder.HighGroundNodes.Count)];
                    }

                    FindPath(_highGroundTarget.Position, dt);
                }
            }
            // Destroy target
            else 
            {
                // Chasing clears the high-ground goal, so the next idle period picks a fresh node.
                _highGroundTarget = null;
                targetPos = _target.Position;
                FindPath(targetPos, dt);
            }

            // Do movement on the path
            if (_path.Count > 0 && Engine.NetworkTime >= _forceWaitRecharge)
            {
                // The path is followed only outside the fuel wait; with no path, or during the
                // wait, Strafe mashes random inputs.
                FollowPath(dt);
            }
            else
            {
                Strafe(dt);
            }
        }

        /// <summary>
        /// As the fallback, chase stays active until another task scores more than 0.1 above its
        /// fixed 0.5.
        /// </summary>
        private float GetTaskChasePriority()
        {
            // Doesn't matter who is on top since we'll want to damage the target regardless of position to do damage for points
            return 0.50f;
        }

        #endregion

        #region Task Grab Health Pickup

        /// <summary>
        /// The grab tasks share this shape, pathing to the cached target and following the path;
        /// with a null target the inputs from earlier updates stay as they were.
        /// </summary>
        private void UpdateTaskGrabHealth(float dt)
        {
            if (_closestHealthPickup == null)
            {
                return;
            }

            FindPath(_closestHealthPickup.Position, dt);
            FollowPath(dt);
        }

        private void EnterTaskGrabHealth()
        {
            if (_closestHealthPickup == null)
            {
                return;
            }

            // Registering the team in the pickup's slots lowers teammates' scores for it, since
            // grab priorities are divided by one plus the team's count.
            _closestHealthPickup.SlotManager.Add(Team);
        }

        /// <summary>
        /// Releases the slot taken on entry.
        /// </summary>
        private void ExitTaskGrabHealth()
        {
            if (_closestHealthPickup == null)
            {
                return;
            }

            _closestHealthPickup.SlotManager.Remove(Team);
        }

        private void UpdateTaskGrabShield(float dt)
        {
            if (_closestShieldPickup == null)
            {
                return;
            }

            FindPath(_closestShieldPickup.Position, dt);
            FollowPath(dt);
        }

        private void EnterTaskGrabShield()
        {
            if (_closestShieldPickup == null)
            {
                return;
            }

            _closestShieldPickup.SlotManager.Add(Team);
        }

        private void ExitTaskGrabShield()
        {
            if (_closestShieldPickup == null)
            {
                return;
            }

            _closestShieldPickup.SlotManager.Remove(Team);
        }

        private void UpdateTaskGrabPowerup(float dt)
        {
            if (_closestPowerupPickup == null)
            {
                return;
            }

            FindPath(_closestPowerupPickup.Position, dt);
            FollowPath(dt);
        }

        private void EnterTaskGrabPowerup()
        {
            if (_closestPowerupPickup == null)
            {
                return;
            }

            _closestPowerupPickup.SlotManager.Add(Team);
        }

        private void ExitTaskGrabPowerup()
        {
            if (_closestPowerupPickup == null)
            {
                return;
            }

            _closestPowerupPickup.SlotManager.Remove(Team);
        }

        private void UpdateTaskGrabBomb(float dt)
        {
            if (_closestBombPickup == null)
            {
                return;
            }

            FindPath(_closestBombPickup.Position, dt);
            FollowPath(dt);
        }

        private void UpdateTaskGrabFuelCell(float dt)
        {
            if (_closestFuelCellPickup == null)
            {
                return;
            }

            FindPath(_closestFuelCellPickup.Position, dt);
            FollowPath(dt);
        }

        /// <summary>
        /// Heads to the own-team capture point found in OnServerUpdate.
        /// </summary>
        private void UpdateTaskScoreBomb(float dt)
        {
            if (_nearestBombCap == null)
            {
                return;
            }

            FindPath(_nearestBombCap.Position, dt);
            FollowPath(dt);
        }

        /// <summary>
        /// Path refreshes come at most once a second, so the bot trails a moving carrier.
        /// </summary>
        private void UpdateTaskEscortBomb(float dt)
        {
            if (_teammateWithBomb == null)
            {
                return;
            }

            FindPath(_teammateWithBomb.Position, dt);
            FollowPath(dt);
        }

        private float GetTaskGrabHealthPriority()
        {
            if (_closestHealthPickup == null)
            {
                return 0.0f;
            }
            if (!(ControlledEntity is IDamageable))
            {
                return 0.0f;
            }
            var damageable = (ControlledEntity as IDamageable);
            // Bodies that can't take damage, or are at full health, don't seek health.
            if (!damageable.CanTakeDamage || damageable.IsFullHealth)
            {
                return 0.0f;
            }

            // At 40% health this gives 0.6; a pickup 10m away gives 1 - 100/400 = 0.75; with no
            // team slots taken, 0.6 * 2 * 0.75 = 0.9, enough to replace a 0.5 chase. Beyond 20m
            // the distance factor is 0.
            float priority = 1.0f - damageable.HealthPercent;
            var healthPickupSqrDist = 1.0f - MathUtils.Clamp01((_closestHealthPickup.Position - ControlledEntity.Position).SquareMagnitude / (20 * 20));
            // Each registration by the team on the pickup divides the score further: one
            // registration halves it.
            priority *= 2.0f * healthPickupSqrDist / (1 + _closestHealthPickup.SlotManager.GetTotalTargetting(Team));
            return priority;
        }

        private float GetTaskGrabShieldPriority()
        {
            if (_closestShieldPickup == null)
            {
                return 0.0f;
            }
            if (!(ControlledEntity is IShieldable))
            {
                return 0.0f;
            }
            var shieldHandler = (ControlledEntity as IShieldable);
            if (shieldHandler.IsFullShields)
            {
                return 0.0f;
            }

            // Same shape as health with a 30m falloff and a weight of 1.5: empty shields with the
            // pickup 15m away give 1 * 1.5 * (1 - 225/900) = 1.125.
            float priority = 1.0f - shieldHandler.ShieldPercent;
            var shieldPickupSqrDist = 1.0f - MathUtils.Clamp01((_closestShieldPickup.Position - ControlledEntity.Position).SquareMagnitude / (30 * 30));
            priority *= 1.5f * shieldPickupSqrDist / (1 + _closestShieldPickup.SlotManager.GetTotalTargetting(Team));
            return priority;
        }

        private float GetTaskGrabPowerupPriority()
        {
            if (_closestPowerupPickup == null)
            {
                return 0.0f;
            }

            // Healthier bots want power-ups more: 0.5 at zero health up to 1.0 at full; a body
            // that isn't damageable keeps 0 and so scores 0.
            float tempValue = 0.0f;
            if (ControlledEntity is IDamageable)
            {
                var damageable = (ControlledEntity as IDamageable);
                tempValue = 0.5f + damageable.HealthPercent * 0.5f;
            }

            // Falloff over 40m: full health with the pickup 20m away gives 2 * 1 * (1 - 400/1600)
            // = 1.5.
            var pickupSqrDist = 1.0f - MathUtils.Clamp01((_closestPowerupPickup.Position - ControlledEntity.Position).SquareMagnitude / (40 * 40));
            tempValue = 2.0f * tempValue * pickupSqrDist / (1 + _closestPowerupPickup.SlotManager.GetTotalTargetting(Team));
            return tempValue;
        }

        /// <summary>
        /// A fixed 200 whenever a bomb pickup exists, with no distance or slot factor; among the
        /// built-in tasks only dodging and fuel cells outrank it.
        /// </summary>
        private float GetTaskGrabBombPriority()
        {
            if (_closestBombPickup == null)
            {
                return 0.0f;
            }

            // Give static value since this will probably be one of the first things that is attended to
            return 200.0f;
        }

        /// <summary>
        /// Fixed at 800, behind only a dodge.
        /// </summary>
        private float GetTaskGrabFuelCellPriority()
        {
            if (_closestFuelCellPickup == null)
            {
                return 0.0f;
            }

            // Give static value since this will probably be one of the first things that is attended to
            return 800.0f;
        }

        /// <summary>
        /// Scores 100 only while the body carries the bomb and an own-team capture point exists.
        /// </summary>
        private float GetTaskScoreBombPriority()
        {
            if (_nearestBombCap == null)
            {
                return 0.0f;
            }

            var character = ControlledEntity as CharacterEntity;
            if (character == null)
            {
                return 0.0f;
            }

            if (!character.IsCarryingBomb)
            {
                return 0.0f;
            }

            // Return static value since this is paramount
            return 100.0f;
        }

        /// <summary>
        /// At 10 it beats the health, shield, power-up and chase scores, which peak at 2, 1.5, 2
        /// and 0.5.
        /// </summary>
        private float GetTaskEscortBombPriority()
        {
            if (_teammateWithBomb == null)
            {
                return 0.0f;
            }

            // Return static since this is second in importance
            return 10.0f;
        }

        #endregion

        /// <summary>
        /// Finds the closest hostile projectile and returns its squared distance, or null with
        /// +infinity when there is none.
        /// </summary>
        private ProjectileEntity GetNearestProjectile(out float sqrDist)
        {
            ProjectileEntity foundProj = null;
            var foundMin = float.PositiveInfinity;
            var validProjectiles = GameInstance.Projectiles;
            for (int i = 0; i < validProjectiles.Count; ++i)
            {
                var proj = validProjectiles[i];
                // Projectiles owned by this bot or a teammate are ignored.
                if (proj.Owner.CompareTeam(this) || proj.Owner == this)
                {
                    continue;
                }

                var ofs = ControlledEntity.Position - proj.Position;                
                // A non-exploding projectile counts only if its velocity relative to the bot
                // points toward the bot (a positive dot with the offset); an exploding one counts
                // whatever its direction.
                if (!proj.WeaponInfo.IsExploding)
                {
                    var projVel = proj.Velocity - ControlledEntity.Velocity;
                    if (Vector2D.Dot(projVel, ofs) < float.Epsilon)
                    {
                        continue;
                    }
                }

                var sqrMag = ofs.SquareMagnitude;
                if (sqrMag < foundMin)
                {
                    foundProj = proj;
                    foundMin = sqrMag;
                }
            }

            sqrDist = foundMin;
            return foundProj;
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses of pickupType are not returned; picks the
        /// nearest by squared distance from this update's list.
        /// </summary>
        private PickupBase GetClosestPickup(Type pickupType)
        {
            PickupBase foundPickup = null;
            var foundMin = float.PositiveInfinity;
            for (int i = 0; i < _pickups.Count; ++i)
            {
                if (_pickups[i].GetType() == pickupType)
                {
                    var sqrDist = (_pickups[i].Position - ControlledEntity.Position).SquareMagnitude;
                    if (sqrDist < foundMin)
                    {
                        foundMin = sqrDist;
                        foundPickup = _pickups[i];
                    }
                }
            }

            return foundPickup;
        }

        /// <summary>
        /// Nearest pickup in a caller's list by squared distance; an empty list gives null.
        /// </summary>
        private T GetClosestPickupOfType<T>(List<T> pickups) where T : PickupBase
        {
            if (pickups.Count == 0)
            {
                return null;
            }

            var resultPickup = default(T);
            var foundMin = float.PositiveInfinity;
            for (int i = 0; i < pickups.Count; ++i)
            {
                var sqrDist = (pickups[i].Position - ControlledEntity.Position).SquareMagnitude;
                if (sqrDist < foundMin)
                {
                    foundMin = sqrDist;
                    resultPickup = pickups[i];
                }
            }

            return resultPickup;
        }

        private void UpdateTasks(float dt)
        {
            var prevTask = _activeTask;
            // The baseline is the active task's score from the previous update, read before the
            // loop recomputes it, so a drop in the active task's own score only takes effect one
            // update later.
            var maxPriority = 0.0f;
            if (_activeTask != null)
            {
                maxPriority = _activeTask.Priority;
            }

            for (int i = 0; i < _tasks.Count; ++i)
            {
                _tasks[i].Priority = _tasks[i].UpdatePriority();
                // A challenger must beat the running best by more than 0.1: against an active 0.5
                // chase, health at 0.58 doesn't take over but 0.61 does. On equal scores the
                // earlier task in the list wins.
                if (_tasks[i].Priority > maxPriority + 0.1f)
                {
                    _activeTask = _tasks[i];
                    maxPriority = _activeTask.Priority;
                }
            }

            // The old task's ExitState runs before the new task's EnterState.
            if (_activeTask != prevTask)
            {
                prevTask?.ExitState?.Invoke();
                _activeTask?.EnterState?.Invoke();
            }

            if (_activeTask != null)
            {
                // Only the winning task's UpdateState runs in this update.
                _activeTask.UpdateState(dt);
            }
        }

        private void OnCharacterTookDamage(DamageMessage dmg)
        {
            if (dmg.Instigator != null && dmg.Instigator.ControlledEntity != null)
            {
                // Damage raises the instigator's aggro by a fifth of it: 10 damage adds 2, up to
                // MAX_AGGRO.
                UpdateAggro(dmg.Instigator.ControlledEntity, 0.2f * dmg.Damage);
            }
        }

        /// <summary>
        /// Keeps the team's slot count on targetable entities in step with _target: the old target
        /// loses this team's slot and the new one gains it.
        /// </summary>
        private void SetTarget(IMoveableEntity target)
        {
            if (_target != target)
            {
                if (_target != null && _target is ITargetable)
                {
                    (_target as ITargetable).SlotManager.Remove(Team);
                }

                if (target != null && target is ITargetable)
                {
                    (target as ITargetable).SlotManager.Add(Team);
                }

                _target = target;
            }
        }

        private bool IsInvalidForTargeting(IMoveableEntity target)
        {
            if (target == null)
                return true;

            var damagable = target as IDamageable;
            var gameEntity = target as GameEntity;
            var ownableEntity = target as IOwnableEntity;
            var character = target as CharacterEntity;

            // Invalid when dead (a non-damageable entity counts as alive), destroyed, belonging to
            // another engine, owned by a teammate, or invisible.
            return !(damagable?.IsAlive ?? true) ||
                (gameEntity != null && (gameEntity.IsDestroyed || gameEntity.Engine != Engine)) ||
                (ownableEntity?.Owner?.CompareTeam(this) ?? false) ||
                (character?.IsInvisible ?? false);
        }

        private void ScanTargets(float dt)
        {
            // Clear invalid current target
            if (IsInvalidForTargeting(_target))
            {
                SetTarget(null);
            }

            // Clear invalid aggroed targets
            for (int i = _aggro.Count - 1; i >= 0; --i)
            {
                // Walking backwards keeps the remaining indices valid as entries are removed.
                var agg = _aggro[i];
                if (IsInvalidForTargeting(agg.Target))
                {
                    _aggro.RemoveAt(i);
                }
                else
                {
                    // Decays by dt down to 0: aggro 0.3 with dt 0.02 gets a change of 0.28 - 0.3 =
                    // -0.02, while aggro 0.01 gets -0.01 and stops at 0.
                    UpdateAggro(_aggro[i], MathUtils.Max(0.0f, agg.Aggro - dt) - agg.Aggro);
                }
            }

            // Refresh alive entities in the world
            for (int i = 0; i < Engine.Entities.Count; ++i)
            {
                // Every damageable, alive, visible entity not owned by a teammate is entered at 0
                // aggro; existing entries are left as they are because a zero change is ignored.
                var moveable = Engine.Entities[i] as IMoveableEntity;
                if (moveable == null) continue;

                var damageable = moveable as IDamageable;
                if (damageable == null) continue;

                var character = moveable as CharacterEntity;

                if (!damageable.CanTakeDamage || !damageable.IsAlive || ((character != null) && character.IsInvisible))
                {
                    continue;
                }

                var ownable = moveable as IOwnableEntity;
                if (ownable != null && ownable.Owner != null && ownable.Owner.CompareTeam(Team))
                {
                    continue;
                }

                UpdateAggro(moveable, 0.0f);
            }

            // The bookkeeping above runs on every update, but target selection itself runs at most
            // every 0.5s.
            if (Engine.NetworkTime < _lastScanTime + INTERVAL_TARGET_SCAN)
            {
                return;
            }

            _lastScanTime = Engine.NetworkTime;

            // Do a scan
            float maxTargetValue = 0.0f;
            // The current target's base aggro plus 0.25 is the bar a rival must beat, so
            // near-equal rivals don't cause switches; with no target the bar is 0.
            if (_target != null)
            {
                maxTargetValue = GetBaseAggro(_target) + PROJECTILE_ARC_SIM_DT;
            }

            for (int i = 0; i < _aggro.Count; ++i)
            {
                var potentialTarget = _aggro[i].Target;
                var potentialAggroSqrDist = (potentialTarget.Position - ControlledEntity.Position).SquareMagnitude;
                var potentialAggroValue = _aggro[i].Aggro + GetBaseAggro(potentialTarget);
                // A candidate scores its stored aggro plus its base aggro and must be within 20m;
                // the highest passing candidate becomes the target.
                if (potentialAggroValue > maxTargetValue && potentialAggroSqrDist < 20.0f * 20.0f)
                {
                    var addTarget = false;
                    if (potentialTarget is ITargetable)
                    {
                        var av = (potentialTarget as ITargetable);
                        // A targetable entity already held by two or more team slots is skipped
                        // unless its score exceeds 1.0; this count includes this bot's own slot
                        // when the candidate is its current target.
                        if (av.SlotManager.GetTotalTargetting(Team) <= 1 || potentialAggroValue > 1.0f)
                        {
                            addTarget = true;
                        }
                        else
                        {
                            addTarget = false;
                        }
                    }
                    else
                    {
                        addTarget = true;
                    }

                    if (addTarget)
                    {
                        SetTarget(potentialTarget);
                        maxTargetValue = potentialAggroValue;
                    }
                }
            }

            // A new target restarts the kiting window, and losing the target also drops the path.
            if (_previousTarget != _target)
            {
                _previousTarget = _target;
                _lastTargetChange = Engine.NetworkTime;
                if (_target == null)
                {
                    ResetPath();
                }
            }
        }

        private float GetBaseAggro(IMoveableEntity entity)
        {
            if (entity == null || ControlledEntity == null)
                return 0.0f;

            if (entity == _opponentWithBomb)
            {
                return MAX_AGGRO;
            }

            // Each fuel cell a character carries adds 8.
            int score = 0;
            if (entity is CharacterEntity)
            {
                score = (entity as CharacterEntity).FuelCells;
            }

            // Sentries get a fixed value by difficulty; other behaviours fall through to the
            // distance formula.
            if (entity is SentryRobotBase)
            {
                switch (Behavior)
                {
                    case BotBehavior.Tutorial:
                    case BotBehavior.Easy:
                        return SENTRY_AGGRO_EASY;
                    case BotBehavior.Medium:
                        return SENTRY_AGGRO_MED;
                    case BotBehavior.Hard:
                        return SENTRY_AGGRO_HARD;
                }
            }

            // CheckLOS returns true when arena geometry blocks the line, so losAggro is true for a
            // clear line.
            var losAggro = !CheckLOS(entity.Position);
            // At 25m with a clear line and 2 fuel cells: (1 - 625/2500) * 5 + 16 = 19.75; beyond
            // 50m only the cell bonus remains.
            var distAggro = 1.0f - MathUtils.Clamp01((ControlledEntity.Position - entity.Position).SquareMagnitude / (50 * 50));
            distAggro *= (losAggro ? 5.0f : 3.0f);
            distAggro += score * 8;
            return distAggro;
        }

        private void UpdateAggro(IMoveableEntity entity, float aggro)
        {
            // The bot's own character is no target; in FFA every team is None, so no team test excludes it.
            if (entity == ControlledEntity) return;

            // A known entity is updated in place; an unknown one is appended with the given aggro,
            // which may be 0.
            for (int i = 0; i < _aggro.Count; ++i)
            {
                if (_aggro[i].Target == entity)
                {
                    UpdateAggro(_aggro[i], aggro);
                    return;
                }
            }

            var newAggro = new TargetAggro()
            {
                Target = entity,
                Aggro = aggro,
            };
            _aggro.Add(newAggro);
        }

        /// <summary>
        /// TargetAggro is a struct, so the parameter is a copy; the result is written back into the
        /// first list entry with the same target.
        /// </summary>
        private void UpdateAggro(TargetAggro targetAggro, float aggro)
        {
            // A zero change does nothing, so re-entering an existing entity at 0 keeps its aggro.
            if (aggro != 0.0f)
            {
                targetAggro.Aggro += aggro;
                // The upper cap is applied here; the lower bound of 0 comes from the decay in
                // ScanTargets.
                if (targetAggro.Aggro > MAX_AGGRO)
                {
                    targetAggro.Aggro = MAX_AGGRO;
                }

                // The entity's TotalAggro receives this entry's new total, not the change.
                if (targetAggro.Target is ITargetable)
                {
                    (targetAggro.Target as ITargetable).TotalAggro += targetAggro.Aggro;
                }

                for (int i = 0; i < _aggro.Count; ++i)
                {
                    if (_aggro[i].Target == targetAggro.Target)
                    {
                        _aggro[i] = targetAggro;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Tests from the body's position; true means static geometry blocks the line.
        /// </summary>
        private bool CheckLOS(Vector2D targetPos)
        {
            return CheckLOS(ControlledEntity.Position, targetPos, out Vector2D _);
        }

        private bool CheckLOS(Vector2D startPos, Vector2D targetPos, out Vector2D hitPos)
        {
            // Only the arena's geometry blocks: the scan also meets characters, the target's own body too.
            var canFire = GameInstance.ProjectileScan(startPos, targetPos, out RayHit2D hit) && hit.HitCollider is IStaticCollider;
            // The hit point is pushed half a unit off the surface along its normal.
            hitPos = hit.Point + hit.Normal * 0.5f;
            return canFire;
        }

        private bool CheckDirectReach(Vector2D targetPos)
        {
            var fromPos = ControlledEntity.Position;
            // Sweeps a player-sized circle from the body to targetPos; the target counts as
            // reachable when the sweep hits nothing.
            var canReach = !GameInstance.GameArena.SweepCircle(ref fromPos, ref targetPos, GameInstance.Config.PlayerSize, -1, out RayHit2D hit);
            return canReach;
        }

        /// <summary>
        /// Predicts whether a shot at launchAngle passes within threshold of targetPosition before
        /// its lifetime ends.
        /// </summary>
        private bool CheckProjectileArc(float launchAngle, float force, float gravity, float lifetime, Vector2D targetPosition, float threshold)
        {
            if (!MathUtils.NonZero(gravity))
            {
                // Without gravity the shot flies straight and launchAngle isn't used: 12m at force
                // 20 takes 0.6s, so this passes if the lifetime exceeds that and nothing static
                // blocks the line.
                var distance = (targetPosition - ControlledEntity.Position).Magnitude;
                var timeToDest = distance / force;
                return timeToDest < lifetime && !CheckLOS(targetPosition);
            }
            else
            {
                var pos = ControlledEntity.Position;
                // The initial velocity is force along the launch angle.
                var vel = Vector2D.Rotate(new Vector2D(force, 0), launchAngle);

                // Steps of 0.25s: at force 20 the shot moves 5 units per step before gravity bends
                // it.
                for (float t = 0; t < lifetime; t += PROJECTILE_ARC_SIM_DT)
                {
                    var nextPos = pos + vel * PROJECTILE_ARC_SIM_DT;

                    // A blocked step ends the flight at the pushed-off hit point, which the final
                    // check then tests.
                    if (CheckLOS(pos, nextPos, out Vector2D hitPos))
                    {
                        pos = hitPos;
                        break;
                    }

                    // Measures the target's distance to the whole step segment, so a fast shot
                    // can't skip past the target between two sample points.
                    var dist = CollisionUtils.DistanceToLine(ref targetPosition, ref pos, ref nextPos, true);
                    if (dist < threshold) // close enough
                    {
                        return true;
                    }

                    // Forward sim
                    pos = nextPos;
                    // Gravity lowers the vertical velocity by gravity * 0.25 on each step.
                    vel -= new Vector2D(0, gravity * PROJECTILE_ARC_SIM_DT);
                }

                // After the lifetime runs out or a wall is hit, the end point must lie within
                // threshold and have a clear line to the target.
                var distToTarget = (pos - targetPosition).SquareMagnitude;
                return distToTarget < threshold * threshold && !CheckLOS(pos, targetPosition, out Vector2D _); // close enough
            }
        }

        private void DebugProjectileArc(float projectileSpeed, float projectileGravity, float launchAngle)
        {
            var pos = ControlledEntity.Position;
            var vel = Vector2D.Rotate(new Vector2D(projectileSpeed, 0), launchAngle);

            // Draws up to 5s of flight in 0.1s steps, stopping at the first blocked segment.
            for (float t = 0; t < 5.0f; t += INTERVAL_FOLLOW_PATH)
            {
                var nextPos = pos + vel * INTERVAL_FOLLOW_PATH;

                DebugDrawer.DrawLine(pos.X, pos.Y, nextPos.X, nextPos.Y);
                
                if (CheckLOS(pos, nextPos, out Vector2D hitPos))
                {
                    DebugDrawer.DrawLine(pos.X, pos.Y, hitPos.X, hitPos.Y);
                    break;
                }

                // Forward sim
                pos = nextPos;
                vel -= new Vector2D(0, projectileGravity) * INTERVAL_FOLLOW_PATH;
            }
        }

        private float GetWeaponRange()
        {
            var weaponRange = 0.0f;
            if (ControlledEntity is IWeaponHolder)
            {
                var weapon = (ControlledEntity as IWeaponHolder).EquippedWeaponInfo;

                // Force 15, ExplodeTime 2 and ForceGravity 10 give 30 - 1 = 29, capped to 20; a
                // body that holds no weapon gets 0.
                weaponRange = weapon.Force * weapon.ExplodeTime;
                weaponRange -= weapon.ForceGravity * INTERVAL_FOLLOW_PATH;
                weaponRange = MathUtils.Min(weaponRange, MAXIMUM_DISTANCE_CHASE);
            }
            return weaponRange;
        }

        private void FindPath(Vector2D pos, float dt)
        {
            // Searches at most once a second; calls in between keep the current path even if the
            // goal has moved.
            if (Engine.NetworkTime < _lastPathfindTime + INTERVAL_FIND_PATH)
            {
                return;
            }
            _lastPathfindTime = Engine.NetworkTime;

            // The remaining fuel fraction is passed to the search along with the start and goal.
            float currentFuel = GetCurrentFuelPercent();

            _pathfinder.FindPath(ControlledEntity.Position, pos, currentFuel, _path);

            if (_path.Count > 0)
            {
                // Resumes at the last steered waypoint if the new path contains it: found past the
                // start it becomes index 1, so the bot advances one step at most; not found
                // restarts at 0.
                _currentNodeIndex = _path.IndexOf(_targetNode);
                if (_currentNodeIndex > 0)
                {
                    _currentNodeIndex = 1;
                }

                if (_currentNodeIndex == -1)
                {
                    _currentNodeIndex = 0;
                }
                else
                {
                    var nodeOffset = _path[_currentNodeIndex].Position - ControlledEntity.Position;
                    // If the target node to move to is heigher than the current node, drop this path and move towards the beginning of the path instead
                    // Also restart the path if the target node cannot be reached directly
                    if (nodeOffset.Y > 5.0f || !CheckDirectReach(_path[_currentNodeIndex].Position))
                    {
                        _currentNodeIndex = 0;
                    }
                }
            }
        }

        private void ResetPath()
        {
            _path.Clear();
            _currentNodeIndex = 0;
        }

        private void FollowPath(float dt)
        {
            // Runs at most every 0.1s; the inputs set on the last run stay held between runs.
            if (ControlledEntity == null || Engine.NetworkTime < _lastFollowTime + INTERVAL_FOLLOW_PATH)
            {
                return;
            }

            _lastFollowTime = Engine.NetworkTime;

            // Determine next landing goal
            Vector2D nodeOffset = new Vector2D();
            if (_path.Count > 0)
            {
                PathWaypoint nextNode = new PathWaypoint();
                // Skips waypoints already reached (within 1m) and, while the current target node
                // is airborne, any within 10m whose successor is directly reachable; after
                // stepping onto a ground waypoint it stops there so the bot lands first.
                while (_currentNodeIndex < _path.Count - 1)
                {
                    nextNode = _path[_currentNodeIndex + 1];
                    nodeOffset = _path[_currentNodeIndex].Position - ControlledEntity.Position;
                    if (nodeOffset.SquareMagnitude < 1.0f ||
                        (!_targetNode.IsGround && nodeOffset.SquareMagnitude < 10 * 10 && CheckDirectReach(nextNode.Position)))
                    {
                        _currentNodeIndex++;
                        if (nextNode.IsGround) // no peaking at the next node if it's land
                            break;
                    }
                    else
                    {
                        break;
                    }
                }

                _targetNode = _path[_currentNodeIndex];
                nodeOffset = _targetNode.Position - ControlledEntity.Position;

                // Reaching the final waypoint within 1m clears the path.
                if (nodeOffset.SquareMagnitude < 1.0f && _currentNodeIndex == _path.Count - 1)
                {
                    ResetPath();
                }
            }

            var timeSinceTargetChanged = Engine.NetworkTime - _lastTargetChange;
            // Kiting: in the first 15s after a target change, if the target is within a shrinking
            // range and directly reachable, the goal becomes a point testRange from the target
            // instead of the waypoint.
            if (_target != null && timeSinceTargetChanged < TARGET_RANGE_TIME_SCALER)
            {
                var ofs = _target.Position - ControlledEntity.Position;
                // The range shrinks linearly: a weapon range of 20, 5s after the change, gives 20
                // * (1 - 5/15) ≈ 13.3.
                var testRange = (float)(GetWeaponRange() * (1.0 - timeSinceTargetChanged / TARGET_RANGE_TIME_SCALER));
                if (ofs.SquareMagnitude <= testRange * testRange && CheckDirectReach(_target.Position))
                {
                    var normalizedDirection = ofs.Normalized;
                    // The heading to the target in degrees plus a uniform jitter of up to 60
                    // degrees either way; the direction vector is rotated by this angle.
                    var randomAngle = MathUtils.Atan2(normalizedDirection.Y, normalizedDirection.X) * 57.29578f;
                    randomAngle += (float)(GameInstance.RNG.NextDouble() - 0.5) * 120.0f;
                    nodeOffset = _target.Position - ControlledEntity.Position + Vector2D.Rotate(normalizedDirection, randomAngle) * testRange;
                }
            }

            // Determine moving input
            var currentFuel = GetCurrentFuelPercent();
            bool thrust = _input.MoveUp;
            bool strafeLeft = _input.MoveLeft;
            bool strafeRight = _input.MoveRight;

            // Use stopping distance to determine when to stop moving
            Vector2D decelDist = new Vector2D();
            if (ControlledEntity is CharacterEntity)
            {
                // Stopping distance works as a dead zone: the bot strafes only toward an offset
                // larger than the distance it would coast.
                decelDist = (ControlledEntity as CharacterEntity).GetDecelerationDistance();
                if (Math.Abs(decelDist.X) < DISTANCE_THRESHOLD)
                {
                    decelDist.X = 0.0f;
                }

                if (Math.Abs(decelDist.Y) < DISTANCE_THRESHOLD)
                {
                    decelDist.Y = 0.0f;
                }
            }

            // Small offsets snap to 0 so the bot doesn't twitch when it is on a waypoint.
            if (Math.Abs(nodeOffset.X) < DISTANCE_THRESHOLD)
            {
                nodeOffset.X = 0.0f;
            }

            if (Math.Abs(nodeOffset.Y) < DISTANCE_THRESHOLD)
            {
                nodeOffset.Y = 0.0f;
            }

            // Strafe left & right
            if (nodeOffset.X < -decelDist.X)
            {
                // An offset X of -3 with a stopping distance of 1 strafes left; an offset of 0.8
                // coasts with no strafe.
                strafeLeft = true;
                strafeRight = false;
            }
            else if (nodeOffset.X > decelDist.X)
            {
                strafeLeft = false;
                strafeRight = true;
            }
            else
            {
                strafeLeft = false;
                strafeRight = false;
            }

            // AI thrust
            if (_targetNode.IsGround && nodeOffset.Y < -0.5f)
            {
                // Heading to a ground waypoint more than 0.5 below, the bot falls without thrust.
                thrust = false;
            }
            else if (nodeOffset.Y > decelDist.Y)
            {
                // Below the goal, an airborne bot thrusts; a grounded bot takes off only when the
                // goal is more than 1 above.
                if (IsGrounded())
                {
                    if (nodeOffset.Y > 1)
                    {
                        thrust = true;
                    }
                    else
                    {
                        thrust = false;
                    }
                }
                else
                {
                    thrust = true;
                }
            }
            else if (Math.Abs(nodeOffset.X) > 5)
            {
                // Level with the goal but more than 5 away horizontally, a grounded bot takes off;
                // in the air it cuts thrust once it has held it for over 0.1s, dodging on a 10%
                // roll when fuel is above 90%.
                _input.Dodge = false;
                if (IsGrounded())
                {
                    thrust = true;
                }
                else if (_input.MoveUp && _lastMoveUpChange < Engine.NetworkTime - 0.1)
                {
                    if (currentFuel > 0.9f && GameInstance.RNG.NextDouble() > 0.9f)
                    {
                        _input.Dodge = true;
                    }

                    thrust = false;
                }
            }
            else
            {
                thrust = false;
            }

            // Vertical input changes at most every 0.2s.
            if (_input.MoveUp != thrust && Engine.NetworkTime > _lastMoveUpChange + INTERVAL_MOVE_VERTICAL_CHANGE)
            {
                _lastMoveUpChange = Engine.NetworkTime;
                _input.MoveUp = thrust;
            }

            // Strafe flags change whenever time has advanced since their last change.
            if (_input.MoveLeft != strafeLeft && Engine.NetworkTime > _lastMoveLeftChange)
            {
                _lastMoveLeftChange = Engine.NetworkTime;
                _input.MoveLeft = strafeLeft;
            }

            if (_input.MoveRight != strafeRight && Engine.NetworkTime > _lastMoveRightChange)
            {
                _lastMoveRightChange = Engine.NetworkTime;
                _input.MoveRight = strafeRight;
            }
        }

        private void Strafe(float dt)
        {
            // Re-rolls the inputs after 0.25, 0.5 or 0.75s: left, right or neither with equal
            // chance, and thrust with a one-in-three chance.
            _buttonMashTimer += dt;
            if (_buttonMashTimer >= _buttonMashNext)
            {
                int r = GameInstance.RNG.Next(0, 3);
                int thrustRoll = GameInstance.RNG.Next(0, 3);

                _input.MoveLeft = r == 0;
                _input.MoveRight = r == 1;
                _input.MoveUp = thrustRoll == 0;
                _input.MoveDown = false;

                _buttonMashTimer = 0.0f;
                // Next(1, 4) returns 1 to 3, giving a delay of 0.25 to 0.75s.
                _buttonMashNext = GameInstance.RNG.Next(1, 4) * PROJECTILE_ARC_SIM_DT;
            }
        }

        private float GetCurrentFuelPercent()
        {
            // Bodies that can't fly report 0 fuel.
            if (!(ControlledEntity is IFlyingEntity))
            {
                return 0;
            }
            return (ControlledEntity as IFlyingEntity).CurrentFuelPercent;
        }

        private bool IsGrounded()
        {
            // Bodies that can't fly count as grounded, so FollowPath's take-off branches apply to
            // them.
            if (!(ControlledEntity is IFlyingEntity))
            {
                return true;
            }
            return (ControlledEntity as IFlyingEntity).IsGrounded;
        }

        /// <summary>
        /// Returns an angle in degrees that leads a moving target, with one extra pass when gravity
        /// applies.
        /// </summary>
        private bool GetLaunchAngle(Vector2D targetPosition, Vector2D targetVelocity, float projectileVelocity, float projectileGravity, out float launchAngle)
        {
            Vector2D startPos = ControlledEntity.Position;
            var estimatedPosition = targetPosition;

            // No gravity: target current position
            if (MathUtils.ApproximatelyZero(projectileGravity))
            {
                // Without gravity the lead uses the straight-line flight time: 10m at speed 20
                // takes 0.5s, so a target moving at (4, 0) is aimed 2 units ahead.
                var dist = (targetPosition - startPos).Magnitude;
                var time = dist / projectileVelocity;
                estimatedPosition += targetVelocity * time;
                var normalizedDirection = (estimatedPosition - startPos).Normalized;
                // 57.29578 converts radians to degrees.
                launchAngle = MathUtils.Atan2(normalizedDirection.Y, normalizedDirection.X) * 57.29578f;
                return true;
            }

            // Gravity: Target in accordance with parabolic arc
            if (!GetLaunchAngle(estimatedPosition, projectileVelocity, projectileGravity, out launchAngle))
            {
                return false;
            }

            // The second pass uses the horizontal flight time of the first angle: 12m across at
            // speed 20 and 60 degrees gives 12 / (20 * 0.5) = 1.2s, and the aim point moves by the
            // target's velocity over that time.
            var dx = estimatedPosition.X - startPos.X;
            var flightTime = MathUtils.Abs(dx) / (projectileVelocity * MathUtils.Abs(MathUtils.Cos(launchAngle * MathUtils.DEG_TO_RAD)));
            estimatedPosition += targetVelocity * flightTime;

            // If the led point is out of reach, the first-pass angle is kept and still reported as
            // success.
            if (!GetLaunchAngle(estimatedPosition, projectileVelocity, projectileGravity, out float pass2Angle))
            {
                return true;
            }

            launchAngle = pass2Angle;
            return true;
        }

        private bool GetLaunchAngle(Vector2D targetPosition, float projectileVelocity, float projectileGravity, out float launchAngle)
        {
            Vector2D startPos = ControlledEntity.Position;
            launchAngle = 0.0f;

            if (MathUtils.NonZero(projectileGravity))
            {
                var direction = targetPosition - startPos;
                var xx = direction.X;
                var yy = direction.Y;
                // Works on the offset from the body; for a target to the left the angle is turned
                // by adding 180.
                var fromLeft = (xx < 0);

                // REF: https://en.wikipedia.org/wiki/Projectile_motion#Angle_%CE%B8_required_to_hit_coordinate_(x,_y)
                float v = projectileVelocity;
                float g = projectileGravity;
                float v2 = v * v;
                float xx2 = xx * xx;
                // The lower root of the projectile-motion angle for hitting (x, y), which gives
                // the flatter of the two arcs; an out-of-reach point makes the square root's
                // argument negative and yields NaN.
                float subtendAngle = MathUtils.Atan((v2 - MathUtils.Sqrt(v2 * v2 - g * (g * xx2 + 2.0f * yy * v2))) / (g * xx));
                if (float.IsNaN(subtendAngle))
                {
                    return false;
                }

                launchAngle = subtendAngle * MathUtils.RAD_TO_DEG;
                if (fromLeft)
                {
                    launchAngle += 180.0f;
                }

                return true;
            }

            // With zero gravity it returns true and an angle of 0.
            return true;
        }

        /// <summary>
        /// UpdatePriority scores the task on each update and Priority keeps the latest score;
        /// UpdateState runs while the task is active, and the optional EnterState and ExitState run
        /// when UpdateTasks switches to or away from it.
        /// </summary>
        public class AITask
        {
            public float Priority;
            public string Name;
            public Func<float> UpdatePriority;
            public Action<float> UpdateState;
            public Action EnterState;
            public Action ExitState;
        }
        /// <summary>
        /// A value type: list entries are copies, so UpdateAggro writes changes back by matching
        /// Target.
        /// </summary>
        private struct TargetAggro : IEquatable<TargetAggro>
        {
            public IMoveableEntity Target;
            public float Aggro;

            public bool Equals(TargetAggro other)
            {
                return false;
            }
        }
    }
}
