using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Store
{
    /// <summary>
    /// Body of having a store purchase checked.
    /// </summary>
    public sealed class VerifyPurchasePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public VerifyPurchasePayloadData Data { get; set; }
    }
}
