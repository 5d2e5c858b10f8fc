using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// The device and the account details sent on account checkplatform.
    /// </summary>
    public sealed class AccountCheckPlatformPayloadData
    {
        [JsonProperty("device_id")]
        public string DeviceID { get; set; }

        [JsonProperty("device_type")]
        public AuthenticationType DeviceType { get; set; }

        [JsonProperty("platform_id")]
        public string PlatformID { get; set; }

        [JsonProperty("platform_type")]
        public string PlatformType { get; set; }
    }
}
