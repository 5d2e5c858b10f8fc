/*
 * Implements a fuel cell pickup that cannot be collected until half a second after it starts. On
 * every server tick it checks whether it has fallen below the arena's kill-height anchor and, if
 * so, despawns itself. Each despawn, whether from falling, from timeout or from the base class,
 * also sends FuelCellDespawnedMsg to the game mode. A collecting pawn receives
 * GrabFuelCellMessage.
 */
using Neon.Core.Utils;
using Neon.Core;
using Neon.Core.Server;
using Neon.Core.Entities;
using NorviRio.Data;


namespace NorviRio.Core
{
    public class FuelCellPickup : PickupBase
    {
        /// <summary>
        /// Grace period in seconds before the cell can be collected.
        /// </summary>
        private const float PickupDelay = 0.5f;

        private double _timeSpawned;

        public FuelCellPickup()
            : base()
        {
            _pickupType = SpawnItemType.FuelCell;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            return base.CloneEntity<FuelCellPickup>() as CloneType;
        }

        public override void Release()
        {
            ObjectPool<FuelCellPickup>.Return(this);
        }

        public override void OnStart()
        {
            base.OnStart();

            // Marks the start time that CanPickUp measures the grace period from.
            _timeSpawned = Engine.NetworkTime;
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // Arenas without a kill-height anchor skip the fall check entirely.
            if (GameInstance.GameArena.KillHeightAnchor != null)
            {
                if (Position.Y < GameInstance.GameArena.KillHeightAnchor.Position.Y)
                {
                    // The despawn message is sent first, while Position is still valid, and only
                    // then is the entity removed from the server and destroyed.
                    OnPickupDespawn();
                    Engine.ServerContext.Despawn(this);
                    Destroy();
                }
            }
        }

        public override void OnPickupDespawn()
        {
            base.OnPickupDespawn();
            
            GameInstance.GameMode.SendMessage(new FuelCellDespawnedMsg());
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            // For example, a cell started at 10.0 becomes collectible from 10.5 onward, and only
            // if the base check also passes.
            return Engine.NetworkTime >= _timeSpawned + PickupDelay && base.CanPickUp(pawn);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            base.OnPickedUp(pawn);

            pawn.SendMessage(new GrabFuelCellMessage());
        }
    }
}
