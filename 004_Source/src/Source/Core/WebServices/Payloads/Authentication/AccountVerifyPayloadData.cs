/*
 * Fills the data field of AccountVerifyPayload with the device, the ID and the code the player
 * received for it.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// The device and the account details sent on account verify.
    /// </summary>
    public sealed class AccountVerifyPayloadData
    {
        [JsonProperty("device_id")]
        public string DeviceID { get; set; }

        [JsonProperty("device_type")]
        public AuthenticationType DeviceType { get; set; }

        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        /// <summary>
        /// The code as the player typed it, sent with the MidatorID it was issued for.
        /// </summary>
        [JsonProperty("midator_code")]
        public string MidatorCode { get; set; }

        /// <summary>
        /// Unset, it is false.
        /// </summary>
        [JsonProperty("remember_me")]
        public bool RememberMe { get; set; }
    }
}
