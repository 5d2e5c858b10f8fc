/*
 * Implements an invisibility pickup that only characters who are not already invisible can
 * collect. On pickup the character receives an InvisibilityMessage with this pickup's Duration,
 * which is used as-is.
 */
using Neon.Core;
using Neon.Core.Server;
using Neon.Core.IO;
using NorviRio.Data;
using Neon.Core.Utils;


namespace NorviRio.Core
{
    public class InvisibilityPickup : PickupBase
    {
        public InvisibilityPickup()
            : base()
        {
            _pickupType = SpawnItemType.Invisibility;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            InvisibilityPickup clone = base.CloneEntity<InvisibilityPickup>();
            // Copies the duration so the clone grants the same effect length.
            clone.Duration = Duration;

            return clone as CloneType;
        }

        public override void Release()
        {
            ObjectPool<InvisibilityPickup>.Return(this);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            // The base call broadcasts the pickup before the character is told to turn invisible.
            base.OnPickedUp(pawn);

            pawn.SendMessage(new InvisibilityMessage()
            {
                Duration = Duration
            });
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            if (!(pawn is CharacterEntity))
                return false;

            // An invisible character cannot stack a second invisibility pickup.
            return !(pawn as CharacterEntity).IsInvisible;
        }
    }
}
