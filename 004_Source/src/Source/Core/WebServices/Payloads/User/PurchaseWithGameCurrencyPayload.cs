using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of buying a store bundle with gold or paragon.
    /// </summary>
    public sealed class PurchaseWithGameCurrencyPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public PurchaseWithGameCurrencyPayloadData Data { get; set; }
    }
}
