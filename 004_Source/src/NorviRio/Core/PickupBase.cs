/*
 * Provides the networked base entity for collectible items. While awake it moves under gravity,
 * sweeps against arena walls and bounces. It falls asleep after resting for more than half a
 * second. The server sends sleep, drop, velocity and precise position to clients, despawns the
 * item at its despawn time, and hands it to the first overlapping pawn that passes CanPickUp.
 * Clients only track overlap with the local player. Subclasses narrow CanPickUp and extend
 * OnPickedUp and OnPickupDespawn, and both paths broadcast a reliable message with the item type
 * and position.
 */
using Neon.Core;
using Neon.Core.Server;
using Neon.Core.Entities;
using Neon.Core.IO;
using NorviRio.Data;
using Newtonsoft.Json;

namespace NorviRio.Core
{
    public class PickupBase : PropEntity<PickupBase, PickupEntityNetState>, ITargetable
    {
        /// <summary>
        /// Added to the pickup size for wall sweeps only, so walls are tested with a larger circle
        /// than pawn overlap.
        /// </summary>
        private const float CollisionPadding = 0.5f;
        /// <summary>
        /// The fraction of reflected velocity kept after a bounce. For example, a speed of 8 leaves
        /// 2.
        /// </summary>
        private const float CollisionBounce = 0.25f;

        /// <summary>
        /// Sent in the pickup message. A value of zero or less marks the pickup as having no
        /// duration.
        /// </summary>
        public float Duration;

        protected SpawnItemType _pickupType;
        protected ItemSpawnAnchor _spawnAnchor;

        private bool _isSleeping;
        private Vector2D _velocity;
        private float _sleepTimer;
        /// <summary>
        /// Any value of zero or less disables timed despawn, and OnStart sets it to -1.
        /// </summary>
        private double _despawnTime;

        private bool _wasDropped;
        TargetSlotManager _slotManager = new TargetSlotManager();

        public PickupBase()
            : base()
        {
        }

        public SpawnItemType PickupType
        {
            get => _pickupType;
        }

        [JsonIgnore]
        public ItemSpawnAnchor SourceAnchor
        {
            get { return _spawnAnchor; }
            set { _spawnAnchor = value; }
        }

        [JsonIgnore]
        public bool Sleeping
        {
            get { return _isSleeping; }
            set { _isSleeping = value; }
        }

        [JsonIgnore]
        public Vector2D Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        [JsonIgnore]
        public double DespawnTime
        {
            get { return _despawnTime; }
            set { _despawnTime = value; }
        }

        [JsonIgnore]
        public float TotalAggro { get; set; }

        [JsonIgnore]
        public TargetSlotManager SlotManager
        {
            get { return _slotManager; }
        }

        [JsonIgnore]
        public bool WasDropped
        {
            get { return _wasDropped; }
            set { _wasDropped = value; }
        }

        [JsonIgnore]
        public bool IsIntersectingLocalPlayer { get; set; } = false;

        public override int GetUpdatePriority(IServerClient client)
        {
            return -1;
        }

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);

            // Sleep is sent inverted as IsAwake.
            state.IsAwake = !_isSleeping;
            state.IsDropped = _wasDropped;

            state.VelX = _velocity.X;
            state.VelY = _velocity.Y;

            // Full-precision position goes alongside the base state, and SetEntityState uses it to
            // overwrite Position.
            state.PrecisePosX = Position.X;
            state.PrecisePosY = Position.Y;

            return state;
        }

        public override void SetEntityState(PickupEntityNetState state, double timestamp)
        {
            base.SetEntityState(state, timestamp);

            Position = new Vector2D(state.PrecisePosX, state.PrecisePosY);

            _isSleeping = state.IsAwake == false;
            _wasDropped = state.IsDropped;

            // Velocity is only taken while awake, so a sleeping pickup keeps its previous velocity
            // locally.
            if (state.IsAwake)
            {
                _velocity.X = state.VelX;
                _velocity.Y = state.VelY;
            }
        }

        public override void OnStart()
        {
            base.OnStart();

            // Resets all per-spawn state, so each start begins asleep, motionless, not dropped,
            // with no anchor and no despawn time.
            _isSleeping = true;
            _velocity = Vector2D.Zero;
            _despawnTime = -1;
            _spawnAnchor = null;
            _wasDropped = false;

            SlotManager.Clear();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // If entity is awake we must apply velocity and check for collisions
            if (!_isSleeping)
            {
                Vector2D prevPosition = Position;
                // Integrates one step with the current velocity, because gravity is applied only
                // after the move.
                Vector2D nextPosition = Position + (_velocity * dt);
                Vector2D moveDir = nextPosition - prevPosition;
                RayHit2D hit;

                // Check for wall collisions
                float collisionSize = GameInstance.Config.PickUpSize + CollisionPadding;

                // The start and end points are passed by ref, so the sleep check further down uses
                // whatever endpoints the sweep leaves.
                if (GameInstance.GameArena.SweepCircle(
                    ref prevPosition, 
                    ref nextPosition, 
                    collisionSize, 
                    -1, 
                    out hit))
                {
                    // Hit!
                    Position = prevPosition + moveDir.Normalized * hit.Distance;

                    // Get exact reflect angle
                    Vector2D hitNormal = Position - hit.Point;
                    // Nudges off the wall so the next sweep does not begin in contact. hitNormal
                    // is not normalized, so the push scales with the distance from the hit point
                    // to the centre.
                    Position += hitNormal * 0.01f;

                    // Bounce against wall
                    _velocity = Vector2D.Reflect(_velocity, hitNormal) * CollisionBounce;
                }
                else
                {
                    // No hit!
                    Position = nextPosition;
                }

                // Apply gravity after sim
                _velocity.Y -= GameInstance.Config.Gravity * dt;

                // Check if should enter sleep state
                if((nextPosition - prevPosition).SquareMagnitude <= float.Epsilon)
                {
                    // Stillness accumulates across frames, and any movement resets it. At a dt of
                    // 1/60, sleep begins on the 31st still frame, because the threshold is
                    // strictly greater than 0.5.
                    _sleepTimer += dt;
                    if(_sleepTimer > 0.5f)
                    {
                        _isSleeping = true;
                    }
                }
                else
                {
                    _sleepTimer = 0;
                }
            }
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // Check if despawn time is reached
            if(_despawnTime > 0 && Engine.NetworkTime >= _despawnTime)
            {
                OnPickupDespawn();

                Engine.ServerContext.Despawn(this);
                Destroy();
                return;
            }

            // Check for pawn intersections
            for(int i = 0; i < GameInstance.Pawns.Count; ++i)
            {
                IPlayableEntity pawn = GameInstance.Pawns[i];

                // Dead damageable pawns are skipped. Pawns that are not damageable are still
                // considered.
                if (pawn is IDamageable && (pawn as IDamageable).IsAlive == false)
                    continue;

                if(!CanPickUp(pawn))
                    continue;

                // Only pawns that support circle tests can collect pickups, and they use the
                // unpadded pickup size.
                if(pawn is ICircleTestable)
                {
                    ICircleTestable testable = pawn as ICircleTestable;
                    Vector2D circlePosition = Position;
                    float circleSize = GameInstance.Config.PickUpSize;

                    if(testable.IntersectCircle(circlePosition, circleSize))
                    {
                        // Pawn is intersecting this pickup!
                        OnPickedUp(pawn);
                        Engine.ServerContext.Despawn(this);
                        Destroy();
                        // The pickup is gone after the first collector, so no other pawn is
                        // tested.
                        break;
                    }
                }
            }
        }

        public override void OnClientUpdate(float dt)
        {
            base.OnClientUpdate(dt);

            // Overlap is only reported for a living, damageable, circle-testable local entity.
            // Otherwise it is cleared.
            if (GameInstance.LocalPlayer?.ControlledEntity is IDamageable &&
                (GameInstance.LocalPlayer.ControlledEntity as IDamageable)?.IsAlive == true &&
                GameInstance.LocalPlayer.ControlledEntity is ICircleTestable)
            {
                IsIntersectingLocalPlayer = (GameInstance.LocalPlayer.ControlledEntity as ICircleTestable)
                    .IntersectCircle(Position, GameInstance.Config.PickUpSize);
            }
            else
            {
                IsIntersectingLocalPlayer = false;
            }
        }

        public virtual void OnPickedUp(IPlayableEntity pawn)
        {
            // The broadcast is only sent for pawns that have an owner whose player ID can be
            // written.
            if (pawn is IOwnableEntity)
            {
                DataWriter writer = Engine.ServerContext.BeginMessage((ushort)ArmajetNetworkMessages.MsgPickup);

                writer.WriteUInt16((pawn as IOwnableEntity).Owner.PlayerID);
                writer.WriteUInt16((ushort)_pickupType);

                // Positions are written with 0.1 precision.
                writer.WriteSingle(Position.X, 0.1f);
                writer.WriteSingle(Position.Y, 0.1f);

                bool hasDuration = Duration > 0;
                writer.WriteBool(hasDuration);
                // The duration is truncated to a short and written even when the flag is false.
                // For example, 7.5 is sent as 7.
                writer.WriteInt16((short)Duration);

                bool hasRespawn = _spawnAnchor != null;
                writer.WriteBool(hasRespawn);

                if (hasRespawn)
                {
                    // Sends an absolute respawn time: the current network time plus the anchor's
                    // delay.
                    writer.WriteDouble(Engine.NetworkTime + _spawnAnchor.RespawnTime);
                }

                Engine.ServerContext.EndMessage(writer, QoSChannel.ReliableOrdered);
            }
        }

        public virtual bool CanPickUp(IPlayableEntity pawn)
        {
            // Lets every pawn collect by default, and subclasses restrict this.
            return true;
        }

        public virtual void OnPickupDespawn()
        {
            DataWriter writer = Engine.ServerContext.BeginMessage((ushort)ArmajetNetworkMessages.MsgPickupDespawned);

            // The despawn message has no player and carries only the type and position.
            writer.WriteUInt16((ushort)_pickupType);

            writer.WriteSingle(Position.X, 0.1f);
            writer.WriteSingle(Position.Y, 0.1f);

            Engine.ServerContext.EndMessage(writer, QoSChannel.ReliableOrdered);
        }
    }
}
