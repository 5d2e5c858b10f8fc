/*
 * Request body for starting a store purchase, serialized by Newtonsoft.Json as an "auth" object
 * beside a "data" object naming the bundle and retailer.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Store
{
    /// <summary>
    /// Body of starting a store purchase.
    /// </summary>
    public sealed class InitializePurchasePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public InitializePurchasePayloadData Data { get; set; }
    }
}
