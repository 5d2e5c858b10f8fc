using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// Body of the account switch call.
    /// </summary>
    public sealed class AccountSwitchPayload : Payload
    {
        [JsonProperty("data")]
        public AccountSwitchPayloadData Data { get; set; }
    }
}
