using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Store
{
    /// <summary>
    /// Answer to the initialize step of a store purchase.
    /// </summary>
    public sealed class InitializePurchaseResponse : Response
    {
        [JsonProperty("data")]
        public InitializePurchaseResponseData Data { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
