using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to refreshing the store: its slots and the changes to the player's items.
    /// </summary>
    public sealed class GetDynamicStoreResponse : Response
    {
        [JsonProperty("store_slots")]
        public DynamicStoreSlotData[] StoreSlots { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
