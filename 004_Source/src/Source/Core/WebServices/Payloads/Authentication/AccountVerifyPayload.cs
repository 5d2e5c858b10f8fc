using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// Body of the account verify call.
    /// </summary>
    public sealed class AccountVerifyPayload : Payload
    {
        [JsonProperty("data")]
        public AccountVerifyPayloadData Data { get; set; }
    }
}
