/*
 * Gives the bounty UI the player's bounty-slot data and the server calls it needs, all through
 * injected services. Reads come from the player cache. The unlock and collect actions pass the
 * slot ID and the caller's callback straight to the client API, so results arrive only through
 * that callback. SetBountyOpenContext finds a pack's rarity before it hands inventory updates to
 * the open context. IsActionable checks server time against the cached slots, and Dispose clears
 * every injected reference.
 */
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.BountyBoxOpen;
using System;

namespace Source.Game.UI.OmniMenu
{
    public sealed class BountyCollectionViewModel : IBountyCollectionViewModel, IDisposable
    {
        #region injects

        [SYBEVAN.DependencyInjection.Inject] private IPlayerCache PlayerCache { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private IClientAPIService API { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private SYBEVAN.Logging.ISBMLog Logger { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private IBountyOpenContext Context { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private IDataService DataService { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private ServerTime ServerTime { get; set; }

        #endregion

        /// <summary>
        /// Read on every access from the cached profile, so it follows cache refreshes; BountyEntry
        /// compares unlock costs against it.
        /// </summary>
        public int PlayerParagon => PlayerCache.UserData.Profile.Paragon;

        /// <summary>
        /// True when at least one slot is full, decrypting and past its ReadyBy time. For example,
        /// with server time 500, a slot with ReadyBy 480 qualifies and one with ReadyBy 520 does
        /// not.
        /// </summary>
        public bool IsActionable
        {
            get
            {
                bool isActionable = false;
                // When server time can't be read, the property stays false rather than guessing
                // which slots are ready.
                if (ServerTime.TryGetServerTime(out long currentServerTime))
                {
                    BountySlot[] bountySlots = PlayerCache.UserData.BountySlots;
                    for (int i = 0; i < bountySlots.Length; i++)
                    {
                        if (bountySlots[i].IsFull && bountySlots[i].IsDecrypting &&
                            currentServerTime >= bountySlots[i].ReadyBy)
                        {
                            isActionable = true;
                            break;
                        }
                    }
                }

                return isActionable;
            }
        }

        /// <summary>
        /// Nulls the injected services, so any later call to a member that uses them throws a
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            PlayerCache = null;
            API = null;
            Logger = null;
            Context = null;
            DataService = null;
            ServerTime = null;
        }

        public BountySlot GetBountySlot(int slotID)
        {
            return PlayerCache.GetBountySlot(slotID);
        }

        public void UnlockBounty(int slotID, ResponseHandler<UnlockBountyResponse> onUnlockBountyComplete)
        {
            API.UnlockBounty(slotID, onUnlockBountyComplete);
        }

        public void CollectBounty(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyComplete)
        {
            API.CollectBounty(slotID, onCollectBountyComplete);
        }

        public void CollectBountyWithCurrency(int slotID,
            ResponseHandler<UnlockBountyResponse> onCollectBountyWithCurrencyComplete)
        {
            API.CollectBountyWithCurrency(slotID, onCollectBountyWithCurrencyComplete);
        }

        public bool SetBountyOpenContext(int packID, Source.Core.WebServices.Payloads.Server.InventoryUpdate[] updates)
        {
            // Pack's rarity is not populated on the client unless loaded from the server
            BountyRarity rarity = BountyRarity.Rare;
            // If the pack can't be found, an error is logged and the Rare default is passed on, so
            // the context is still set.
            Pack pack = DataService.GetPack(packID);
            if (pack != null)
            {
                rarity = pack.Rarity;
            }
            else
            {
                Logger.LogError($"PackID not found: {packID}");
            }

            return Context.SetBountyFromInventoryUpdate(updates, rarity);
        }
    }
}
