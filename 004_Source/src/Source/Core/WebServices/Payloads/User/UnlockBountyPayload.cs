using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of the bounty unlock and collect calls.
    /// </summary>
    public sealed class UnlockBountyPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public BountyData Data { get; set; }
    }
}
