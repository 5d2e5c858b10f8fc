using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// The device and the account details sent on account logout.
    /// </summary>
    public sealed class AccountLogoutPayloadData
    {
        [JsonProperty("device_id")]
        public string DeviceID { get; set; }

        [JsonProperty("device_type")]
        public AuthenticationType DeviceType { get; set; }

        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }
    }
}
