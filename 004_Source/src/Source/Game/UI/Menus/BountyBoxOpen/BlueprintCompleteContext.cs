/*
 * Holds a reward type and ID, which BlueprintCompleteView reads to choose what to show.
 */
namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BlueprintCompleteContext : IBlueprintCompleteContext
    {
        public BountyRewardType RewardType { get; set; }
        public int RewardID { get; set; }
    }
}
