/*
 * Implements a health pickup for damageable pawns that are not at full health. On pickup it
 * broadcasts the pickup through the base class, then sends the pawn a FillHealthMessage with an
 * amount of 100.
 */
using Neon.Core;
using Neon.Core.Server;
using Neon.Core.IO;
using NorviRio.Data;
using Neon.Core.Utils;


namespace NorviRio.Core
{
    public class HealthPickup : PickupBase
    {
        public HealthPickup()
            : base()
        {
            _pickupType = SpawnItemType.Health;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            return base.CloneEntity<HealthPickup>() as CloneType;
        }

        public override void Release()
        {
            ObjectPool<HealthPickup>.Return(this);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            // The base call broadcasts the pickup before the pawn is told to heal.
            base.OnPickedUp(pawn);

            pawn.SendMessage(new FillHealthMessage()
            {
                Amount = 100
            });
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            // Pawns that cannot take damage never collect health.
            if (!(pawn is IDamageable))
                return false;

            return !(pawn as IDamageable).IsFullHealth;
        }
    }
}
