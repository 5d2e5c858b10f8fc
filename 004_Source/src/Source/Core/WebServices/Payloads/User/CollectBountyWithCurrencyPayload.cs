using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of collecting a bounty early by paying for it.
    /// </summary>
    public sealed class CollectBountyWithCurrencyPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public CollectBountyData Data { get; set; }
    }
}
