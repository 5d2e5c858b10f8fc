using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// Body of the account register call.
    /// </summary>
    public sealed class AccountRegisterPayload : Payload
    {
        [JsonProperty("data")]
        public AccountRegisterPayloadData Data { get; set; }
    }
}
