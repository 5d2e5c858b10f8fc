/*
 * Value-type payloads describing a craft or a recycle for analytics; copying a
 * CraftingAnalyticsInfo shares its IngredientCosts array, since arrays are references.
 */
using Source.Game.Weapons;

namespace Source.Core.ThirdParty
{
    public struct CraftingAnalyticsInfo
    {
        public int WeaponID;
        public int TypeID;
        public int GoldCost;
        public int ParagonCost;
        public AnalyticsWeaponIngredient[] IngredientCosts;
    }
    public struct RecyclingAnalyticsInfo
    {
        public int WeaponID;
        public int GoldCost;
        public int ParagonCost;
        public int RewardXP;
    }
}
