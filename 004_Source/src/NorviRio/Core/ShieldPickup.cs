/*
 * Implements a shield pickup for pawns that support shields and are not at full shields. On pickup
 * it broadcasts through the base class, then sends the pawn a FillShieldsMessage with an amount of
 * 100.
 */
using Neon.Core;
using Neon.Core.Server;
using Neon.Core.IO;
using NorviRio.Data;
using Neon.Core.Utils;


namespace NorviRio.Core
{
    public class ShieldPickup : PickupBase
    {
        public ShieldPickup()
            : base()
        {
            _pickupType = SpawnItemType.Shields;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            return base.CloneEntity<ShieldPickup>() as CloneType;
        }

        public override void Release()
        {
            ObjectPool<ShieldPickup>.Return(this);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            // The base call broadcasts the pickup before the pawn's shields are filled.
            base.OnPickedUp(pawn);

            pawn.SendMessage(new FillShieldsMessage()
            {
                Amount = 100
            });
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            // Pawns without shields can never collect this pickup.
            if (!(pawn is IShieldable))
                return false;

            return !(pawn as IShieldable).IsFullShields;
        }
    }
}
