/*
 * Json.NET writes the player's credentials under the "auth" key and the purchase details under
 * "data", the same two-key shape the other authenticated bodies here use.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Store
{
    /// <summary>
    /// Body of redeeming a verified purchase.
    /// </summary>
    public sealed class RedeemPurchasePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public RedeemPurchasePayloadData Data { get; set; }
    }
}
