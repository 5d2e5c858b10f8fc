/*
 * Declares settable box and item rarities, reward type and reward ID, and a read-only blueprint
 * count. SetBountyFromInventoryUpdate fills them from InventoryUpdate entries and returns a bool.
 */
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public interface IBountyOpenContext
    {
        BountyRarity BoxRarity { get; set; }
        BountyRarity ItemRarity { get; set; }
        BountyRewardType RewardType { get; set; }
        int RewardID { get; set; }
        int BlueprintsCollected { get; }
        bool SetBountyFromInventoryUpdate(InventoryUpdate[] updates, BountyRarity boxRarity);
    }
}
