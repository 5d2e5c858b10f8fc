/*
 * Wraps the inventory array of server InventoryUpdate entries from a JSON response.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class InventoryUpdateData
    {
        [Newtonsoft.Json.JsonProperty("inventory")]
        public Payloads.Server.InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
