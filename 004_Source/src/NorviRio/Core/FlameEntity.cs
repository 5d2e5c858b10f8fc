/*
 * Server-side area hazard. OnStart records the spawn time. After that, each server update despawns
 * and destroys the entity once Lifetime has elapsed. Otherwise, every DamageInterval seconds it
 * scans damageable, movable entities and sends a DamageMessage to each living, damage-taking one
 * that is within Radius and not on the owner's team. The owner reaches clients only as a player ID
 * and is looked up again on receipt.
 */
using Neon.Core;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using Source.Core.WebServices.Data;
using System.Collections.Generic;

namespace NorviRio.Core
{
    public class FlameEntity : PropEntity<FlameEntity, Data.ActorEntityNetState>
    {
        public float DamageInterval = 0.25f;
        public int BaseDamage = 0;
        public float Heat = 0.20f;
        public float Lifetime = 5.0f;
        public float Radius = 1.00f;

        public BasePlayerController Owner { get; set; }
        public Weapon WeaponInfo { get; set; }

        private double _spawnTime;
        private double _dmgTime;

        public override int GetUpdatePriority(IServerClient client)
        {
            return -1;
        }

        public FlameEntity() : base()
        {
           
        }

        public override void OnStart()
        {
            base.OnStart();

            _spawnTime = Engine.NetworkTime;
            // Set far in the past so the first server update already passes the interval check and
            // deals damage at once.
            _dmgTime = -100.00;
        }

        public override void Reset()
        {
            WeaponInfo = null;

            base.Reset();
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // This is checked before damage, so no damage is dealt on the tick the flame expires.
            if (Engine.NetworkTime >= _spawnTime + Lifetime)
            {
                Engine.ServerContext.Despawn(this);
                this.Destroy();
                return;
            }

            if (Engine.NetworkTime >= _dmgTime + DamageInterval)
            {
                _dmgTime = Engine.NetworkTime;

                _tempDamageList.Clear();
                GameInstance.GetEntitiesOfType<IDamageable, IMoveableEntity>(_tempDamageList);
                for (int i = 0; i < _tempDamageList.Count; i++)
                {
                    if (_tempDamageList[i].CanTakeDamage == false || _tempDamageList[i].IsAlive == false)
                        continue;

                    // Entities whose owner shares the flame owner's team are skipped, while
                    // entities with no owner fall through and can be hit.
                    if ((_tempDamageList[i] as IOwnableEntity)?.Owner?.CompareTeam(Owner) == true)
                        continue;

                    // Squared distance avoids a square root. With Radius 1, a target offset by
                    // (0.6, 0.8) gives 1.0 and is still hit, because the bound is inclusive.
                    float rad = ((_tempDamageList[i] as IMoveableEntity).Position - Position).SquareMagnitude;

                    if (rad <= Radius * Radius)
                    {
                        _tempDamageList[i].ReceiveMessage(new DamageMessage(BaseDamage, 0, Heat, false, Owner, null, WeaponInfo, Vector2D.Zero));
                    }
                }
            }
        }

        /// <summary>
        /// Reused across ticks and cleared before each scan, so a scan allocates no new list.
        /// </summary>
        List<IDamageable> _tempDamageList = new List<IDamageable>();

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            var state = base.GetEntityState<StateType>(targetClient, isInitialState);
            state.IsOwner = false;
            state.OwnerID = Owner != null ? Owner.PlayerID : (ushort)0;
            return state;
        }

        public override void SetEntityState(Data.ActorEntityNetState state, double timestamp)
        {
            base.SetEntityState(state, timestamp);

            Owner = GameInstance.FindPlayerByID(state.OwnerID);
        }

        public override CloneType CloneEntity<CloneType>()
        {
            var c = base.CloneEntity<CloneType>();

            c.BaseDamage = BaseDamage;
            c.DamageInterval = DamageInterval;
            c.Heat = Heat;
            c.Lifetime = Lifetime;
            c.Radius = Radius;

            return c;
        }
    }
}
