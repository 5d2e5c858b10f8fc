using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// The device and the account details sent on account register.
    /// </summary>
    public sealed class AccountRegisterPayloadData
    {
        [JsonProperty("device_id")]
        public string DeviceID { get; set; }

        [JsonProperty("device_type")]
        public AuthenticationType DeviceType { get; set; }

        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        [JsonProperty("register_newsletter")]
        public bool RegisterNewsletter { get; set; }
    }
}
