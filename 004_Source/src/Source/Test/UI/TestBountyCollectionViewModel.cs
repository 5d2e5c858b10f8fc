/*
 * Serves the bounty view model's state from inspector fields. GetBountySlot searches the
 * serialized slot array and returns a new BountySlot copied from the first match. The unlock and
 * collect calls are handed unchanged to the injected API service, whose handler gets the response.
 * SetBountyOpenContext passes the inventory updates to the injected open context with a fixed
 * rarity.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.UI.OmniMenu;
using UnityEngine;

namespace Source.Test.UI
{
    /// <summary>
    /// Serves the bounty slots, paragon and actionable state from inspector fields; the unlock and
    /// collect calls still go to the API.
    /// </summary>
    public sealed class TestBountyCollectionViewModel : SYBEVANBehaviour, IBountyCollectionViewModel
    {
        /// <summary>
        /// Serialized mirror of the BountySlot fields that GetBountySlot copies, edited in the
        /// inspector.
        /// </summary>
        [System.Serializable]
        private sealed class TestBountySlot
        {
            [SerializeField] public int SlotID;
            [SerializeField] public int PackID;
            [SerializeField] public bool IsFull;
            [SerializeField] public bool IsDecrypting;
            /// <summary>
            /// Copied unchanged into the slot.
            /// </summary>
            [SerializeField] public long ReadyBy;
        }

        [SerializeField] private int _playerParagon;
        [SerializeField] private bool _isActionable;
        /// <summary>
        /// May be null or contain null entries; the search skips both.
        /// </summary>
        [SerializeField] private TestBountySlot[] _bountySlots;

        // DI
        private IClientAPIService _api;
        private IBountyOpenContext _bountyOpenContext;

        /// <summary>
        /// Setter-only injection points; the stored fields are what the calls use.
        /// </summary>
        [Inject]
        private IClientAPIService API
        {
            set => _api = value;
        }

        [Inject]
        private IBountyOpenContext BountyOpenContext
        {
            set => _bountyOpenContext = value;
        }

        public int PlayerParagon => _playerParagon;
        public bool IsActionable => _isActionable;

        /// <summary>
        /// Builds a new slot from the first inspector entry with the ID; null when none has it.
        /// </summary>
        public BountySlot GetBountySlot(int slotID)
        {
            if (_bountySlots != null)
            {
                for (int i = 0; i < _bountySlots.Length; i++)
                {
                    TestBountySlot slot = _bountySlots[i];
                    // The first entry with the ID wins; later duplicates are never returned.
                    if (slot != null && slot.SlotID == slotID)
                    {
                        // A new object on each call, so changing it does not change the inspector
                        // data.
                        return new BountySlot
                        {
                            SlotID = slot.SlotID,
                            PackID = slot.PackID,
                            IsFull = slot.IsFull,
                            IsDecrypting = slot.IsDecrypting,
                            ReadyBy = slot.ReadyBy
                        };
                    }
                }
            }

            return null;
        }

        public void UnlockBounty(int slotID, ResponseHandler<UnlockBountyResponse> onUnlockBountyComplete)
        {
            // Forwarded unchanged; the outcome arrives through the handler.
            _api.UnlockBounty(slotID, onUnlockBountyComplete);
        }

        public void CollectBounty(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyComplete)
        {
            _api.CollectBounty(slotID, onCollectBountyComplete);
        }

        public void CollectBountyWithCurrency(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyWithCurrencyComplete)
        {
            _api.CollectBountyWithCurrency(slotID, onCollectBountyWithCurrencyComplete);
        }

        /// <summary>
        /// The open context decides; the test open context keeps its inspector reward.
        /// </summary>
        public bool SetBountyOpenContext(int slotID, InventoryUpdate[] updates)
        {
            // The slot ID is not passed on, and the rarity is always Rare. This returns false when
            // no open context was injected.
            return _bountyOpenContext != null && _bountyOpenContext.SetBountyFromInventoryUpdate(updates, BountyRarity.Rare);
        }
    }
}
