/*
 * Wraps the inventory array of server InventoryUpdate entries, the same shape as
 * InventoryUpdateData.
 */
namespace Source.Core.WebServices.Data
{
    public class PlayerRecycledChangeData
    {
        [Newtonsoft.Json.JsonProperty("inventory")]
        public Payloads.Server.InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
