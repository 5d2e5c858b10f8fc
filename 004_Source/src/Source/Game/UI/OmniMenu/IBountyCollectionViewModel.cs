/*
 * Contract for a view model over bounty slots addressed by an integer slot ID. Callers read a
 * slot, the player's paragon value and an actionable flag. The unlock operation and both collect
 * operations return nothing and report back later through a ResponseHandler of
 * UnlockBountyResponse.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.User;

namespace Source.Game.UI.OmniMenu
{
    public interface IBountyCollectionViewModel
    {
        int PlayerParagon { get; }
        bool IsActionable { get; }
        BountySlot GetBountySlot(int slotID);
        void UnlockBounty(int slotID, ResponseHandler<UnlockBountyResponse> onUnlockBountyComplete);
        void CollectBounty(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyComplete);
        void CollectBountyWithCurrency(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyWithCurrencyComplete);
        /// <summary>
        /// Takes the inventory updates for one slot and reports the outcome only as a bool.
        /// </summary>
        bool SetBountyOpenContext(int slotID, InventoryUpdate[] updates);
    }
}
