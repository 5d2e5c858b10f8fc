/*
 * Bounty rarity tiers: Invalid is 0 and the others count up from 1.
 */
namespace Source.Core.WebServices.Data
{
    public enum BountyRarity
    {
        Invalid = 0,
        Common,
        Rare,
        Epic,
        Legendary,
        Shared,
    }
}
