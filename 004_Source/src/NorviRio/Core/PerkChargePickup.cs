/*
 * Implements a perk-charge pickup for pawns that implement IPerkCharger and currently report that
 * they can charge their perk. On pickup it broadcasts through the base class, then sends
 * FillPerkChargeMessage with an amount of 100.
 */
using Neon.Core;
using Neon.Core.Server;
using Neon.Core.IO;
using NorviRio.Data;
using Neon.Core.Utils;


namespace NorviRio.Core
{
    public class PerkChargePickup : PickupBase
    {
        public PerkChargePickup()
            : base()
        {
            _pickupType = SpawnItemType.PerkCharge;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            return base.CloneEntity<PerkChargePickup>() as CloneType;
        }

        public override void Release()
        {
            ObjectPool<PerkChargePickup>.Return(this);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            base.OnPickedUp(pawn);

            pawn.SendMessage(new FillPerkChargeMessage()
            {
                Amount = 100
            });
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            bool canCharge = true;

            // Pawns without perk charging are rejected outright.
            if (!(pawn is IPerkCharger))
                return false;

            // True only when CanChargePerk is true, since canCharge is fixed at true.
            return (pawn as IPerkCharger).CanChargePerk == canCharge;
        }
    }
}
