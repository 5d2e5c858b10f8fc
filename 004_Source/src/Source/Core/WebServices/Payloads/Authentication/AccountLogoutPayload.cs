using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// Body of the account logout call.
    /// </summary>
    public sealed class AccountLogoutPayload : Payload
    {
        [JsonProperty("data")]
        public AccountLogoutPayloadData Data { get; set; }
    }
}
