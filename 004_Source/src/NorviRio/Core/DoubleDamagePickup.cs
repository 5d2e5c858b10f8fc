/*
 * Implements a pickup that gives a character double damage for a limited time. Only characters
 * that do not already have double damage can collect it. On pickup the character receives a
 * message carrying the duration.
 */
using Neon.Core;
using Neon.Core.Server;
using Neon.Core.IO;
using NorviRio.Data;
using Neon.Core.Utils;


namespace NorviRio.Core
{
    public class DoubleDamagePickup : PickupBase
    {
        public DoubleDamagePickup()
            : base()
        {
            _pickupType = SpawnItemType.DoubleDamage;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            DoubleDamagePickup clone = base.CloneEntity<DoubleDamagePickup>();
            // Copies the duration so the clone grants the same length of effect.
            clone.Duration = Duration;

            return clone as CloneType;
        }

        public override void Release()
        {
            ObjectPool<DoubleDamagePickup>.Return(this);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            // A pickup with no spawn anchor takes its remaining lifetime as the effect duration.
            // For example, despawn at 120.0 and a pickup at 112.5 gives 7.5 seconds.
            if (SourceAnchor == null)
            {
                float duration = (float)(DespawnTime - Engine.NetworkTime);
                Duration = duration;
            }

            pawn.SendMessage(new DoubleDamageMessage()
            {
                Duration = Duration
            });

            // Runs after Duration is set, so the broadcast pickup message carries the recomputed
            // duration.
            base.OnPickedUp(pawn);
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            if (!(pawn is CharacterEntity))
                return false;

            return !(pawn as CharacterEntity).DoubleDamageEnabled;
        }
    }
}
