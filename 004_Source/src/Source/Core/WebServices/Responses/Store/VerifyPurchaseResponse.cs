using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Store
{
    /// <summary>
    /// Answer to the verify step of a store purchase.
    /// </summary>
    public sealed class VerifyPurchaseResponse : Response
    {
        [JsonProperty("data")]
        public VerifyPurchaseResponseData Data { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
