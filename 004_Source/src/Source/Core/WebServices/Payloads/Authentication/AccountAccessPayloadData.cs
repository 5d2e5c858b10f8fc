using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// The device, the ID login if any, and the game version sent on account access.
    /// </summary>
    public sealed class AccountAccessPayloadData
    {
        [JsonProperty("game_version")]
        public int GameVersion { get; set; }

        [JsonProperty("device_id")]
        public string DeviceID { get; set; }

        [JsonProperty("device_type")]
        public AuthenticationType DeviceType { get; set; }

        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        [JsonProperty("midator_token")]
        public string MidatorToken { get; set; }

        [JsonProperty("is_ftue_completed")]
        public bool IsFTUECompleted { get; set; }
    }
}
