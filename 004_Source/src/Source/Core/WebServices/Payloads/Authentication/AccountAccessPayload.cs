using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// Body of the account access call: who the device and player are.
    /// </summary>
    public sealed class AccountAccessPayload : Payload
    {
        [JsonProperty("data")]
        public AccountAccessPayloadData Data { get; set; }
    }
}
