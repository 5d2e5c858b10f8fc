/*
 * Declares a settable reward type and reward ID.
 */
namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public interface IBlueprintCompleteContext
    {
        BountyRewardType RewardType { get; set; }
        int RewardID { get; set; }
    }
}
