/*
 * Implements a player-owned robot that takes damage, syncs its health and acts as a circular
 * collider. OnStart fills health, looks up the explosion weapon from SentryExplosionProjectileID,
 * registers with the game's colliders and starts ghosted; the server update ends ghosting after
 * 0.5 seconds spent grounded. ReceiveMessage zeroes friendly or ghosted damage, subtracts it and
 * sends a reliable damage report; on death it awards the instigator and explodes. Collision
 * queries test against a circle of CollisionRadius around Position.
 */
using NorviRio.Data;
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Utils;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
    public class SentryRobot : SentryRobotBase, IDamageable, ICollider,
        IMessageHandler<DamageMessage>, ICircleSweepTest, IRaycastable, IPointTestable
    {
        [JsonIgnore]
        public bool CanTakeDamage => true;
        [JsonIgnore]
        public bool IsAlive => _health > 0;
        /// <summary>
        /// Falls back to GameTeam.None when there is no owner.
        /// </summary>
        public GameTeam Team => Owner?.Team ?? GameTeam.None;
        [JsonIgnore]
        public double TimeDied => 0;
        [JsonIgnore]
        public bool IsFullHealth => _health == MaxHealth;
        [JsonIgnore]
        public float HealthPercent => _health / (float)MaxHealth;
        [JsonIgnore]
        public override int MaxHealth => SentryMaxHealth;

        [JsonIgnore]
        protected virtual AwardKillType KillType => AwardKillType.SentryDestroyed;

        public event TookDamageHandler OnTookDamage;
        /// <summary>
        /// Weapon data ID for the death explosion; read once in OnStart and copied to clones.
        /// </summary>
        public int SentryExplosionProjectileID = 1009;

        private const float GhostDuration = 0.5f;

        private const int KillScore = 100;
        private const int SentryMaxHealth = 200;

        private int _health;
        private Weapon _sentryExplosionWeapon;
        private float _ghostExpireTimer;

        public override INetworkedEntity Clone()
        {
            return CloneEntity<SentryRobot>();
        }

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            var state = base.GetEntityState<StateType>(targetClient, isInitialState);
            // Health fits in a byte because it starts at 200 and is clamped to 0 on death.
            state.Health = (byte)_health;

            return state;
        }

        public override void SetEntityState(SentryRobotNetState state, double timestamp)
        {
            base.SetEntityState(state, timestamp);
            _health = state.Health;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            var obj = base.CloneEntity<CloneType>();

            var sentry = (obj as SentryRobot);
            sentry.SentryExplosionProjectileID = SentryExplosionProjectileID;

            return obj;
        }

        public override void OnStart()
        {
            base.OnStart();

            _health = MaxHealth;
            _sentryExplosionWeapon = GameInstance.GameData.GetWeapon(SentryExplosionProjectileID);

            // Paired with UnregisterCollider in OnDestroy.
            GameInstance.RegisterCollider(this);

            _ghosted = true;
            _ghostExpireTimer = 0;
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // The ghost timer only advances while grounded and is not reset while airborne; at dt
            // 0.1, five grounded updates reach 0.5 and end ghosting.
            if(_ghosted && _grounded)
            {
                _ghostExpireTimer += dt;
                if(_ghostExpireTimer >= GhostDuration)
                {
                    _ghosted = false;
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            GameInstance.UnregisterCollider(this);
        }

        public override void Release()
        {
            ObjectPool<SentryRobot>.Return(this);
        }

        public void ReceiveMessage(DamageMessage damage)
        {
            if (_health == 0) //don't process damage if we died already. could cause a kill award bug
            {
                return;
            }

            // Friendly and ghosted hits are zeroed rather than dropped, so they still raise
            // OnTookDamage and send a report.
            if(damage.Instigator != null && Owner.CompareTeam(damage.Instigator))
            {
                damage.Damage = 0;
            }

            if(_ghosted)
            {
                damage.Damage = 0;
            }

            // Health may go below zero here; it is clamped after the kill handling below.
            _health -= damage.Damage;

            OnTookDamage?.Invoke(damage);

            // The report uses a fixed field order: damage, a false flag, owner player ID, this
            // robot's network ID, then the optional instigator ID and the optional projectile
            // network ID with its offset from the robot, each preceded by a presence flag.
            var writer = Engine.ServerContext.BeginMessage(21);
            writer.WriteVarUInt16((ushort)damage.Damage);
            writer.WriteBool(false);
            writer.WriteUInt16(Owner.PlayerID);
            writer.WriteUInt32(NetworkID.Value);
            writer.WriteBool(damage.Instigator != null);
            if (damage.Instigator != null)
            {
                writer.WriteUInt16(damage.Instigator.PlayerID);
            }
            writer.WriteBool(damage.Projectile != null);
            if (damage.Projectile != null)
            {
                writer.WriteUInt32(((GameEntity)damage.Projectile).NetworkID.Value);
                var offset = damage.Projectile.Position - Position;
                writer.WriteSingle(offset.X, 0.1f);
                writer.WriteSingle(offset.Y, 0.1f);
            }
            Engine.ServerContext.EndMessage(writer, QoSChannel.Reliable);

            if (_health <= 0)
            {
                // Only human instigators get the kill award, worth KillScore points.
                if(damage.Instigator != null
                    && damage.Instigator.IsHuman)
                {
                    GameInstance.GiveAward(damage.Instigator, null, KillType, KillScore, damage.WeaponInfo.ID);
                }

                _health = 0; //clamp to 0
                Explode();
            }
        }

        public override void Explode()
        {
            //send fake projectile to explode
            FireProjectile(true, _sentryExplosionWeapon, 0);

            base.Explode();
        }

        /// <summary>
        /// The shared sweep routine returns time as a fraction of the sweep, so distance is sweep
        /// length times time: a sweep of 10 with time 0.3 reports 3. The hit point lies on this
        /// robot's surface toward the swept circle's centre at that time, and hit is filled even
        /// when nothing was struck.
        /// </summary>
        public bool SweepCircle(ref Vector2D start, ref Vector2D end, float radius, int mask, out RayHit2D hit)
        {
            float r = this.CollisionRadius;
            Vector2D c = this.Position;
            Vector2D sweep = end - start;
            Vector2D normal = Vector2D.Zero;
            float time;
            bool hitResult = CollisionUtils.SweepCircleCircle(ref start, radius, ref sweep, ref c, r, ref normal, out time);
            var ptHit = start + sweep * time;

            var norm = (ptHit - Position).Normalized;
           hit = new RayHit2D
            {
                Distance = sweep.Magnitude * time,
                Point = Position + norm * r,
                Normal = norm,
                HitCollider = this
            };

            return hitResult;
        }

        public bool Raycast(ref Vector2D start, ref Vector2D end, int mask, out RayHit2D hit)
        {
            // A ray is a sweep with zero radius.
            return SweepCircle(ref start, ref end, 0, mask, out hit);
        }

        /// <summary>
        /// Points on the boundary count as inside.
        /// </summary>
        public bool ContainsPoint(Vector2D pt)
        {
            return (pt - Position).SquareMagnitude <= CollisionRadius * CollisionRadius;
        }
    }
}
