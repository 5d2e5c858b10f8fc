/*
 * Holds a rarity id, a count and a maximum mod count, all set by its only constructor; unlike the
 * other data classes it has no JSON key bindings and no parameterless constructor.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class PlayerWeaponRarityData
    {
        public PlayerWeaponRarityData(Int32 rarityID, Int32 count, Int32 maxMods)
        {
            this.RarityID = rarityID;
            this.Count = count;
            this.MaxNumberOfMods = maxMods;
        }

        public Int32 RarityID { get; set; }

        public Int32 Count { get; set; }

        public Int32 MaxNumberOfMods { get; set; }
    }
}
