using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Store
{
    /// <summary>
    /// Answer to the redeem step of a store purchase.
    /// </summary>
    public sealed class RedeemPurchaseResponse : Response
    {
        [JsonProperty("data")]
        public RedeemPurchaseResponseData Data { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
