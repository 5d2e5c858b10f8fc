/*
 * Holds the reply to a game-currency purchase as three parts, each read from its own JSON key: the
 * purchase result, the store slots sent back with it, and the inventory changes that follow.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to buying a bundle with gold or paragon.
    /// </summary>
    public sealed class PurchaseWithGameCurrencyResponse : Response
    {
        [JsonProperty("data")]
        public PurchaseWithGameCurrencyResponseData Data { get; set; }

        [JsonProperty("store_slots")]
        public DynamicStoreSlotData[] StoreSlots { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
