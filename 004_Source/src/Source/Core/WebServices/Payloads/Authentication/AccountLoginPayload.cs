using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// Body of the account login call.
    /// </summary>
    public sealed class AccountLoginPayload : Payload
    {
        [JsonProperty("data")]
        public AccountLoginPayloadData Data { get; set; }
    }
}
