using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// Body of the account checkplatform call.
    /// </summary>
    public sealed class AccountCheckPlatformPayload : Payload
    {
        [JsonProperty("data")]
        public AccountCheckPlatformPayloadData Data { get; set; }
    }
}
