using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices
{
    /// <summary>
    /// What account the platform ID belongs to and whether the player must switch to it.
    /// </summary>
    public sealed class AccountCheckPlatformResponseData
    {
        [JsonProperty("account_status")]
        public AccountStatus AccountStatus { get; set; }

        [JsonProperty("requires_midator_id")]
        public bool RequiresMidatorID { get; set; }

        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("level_id")]
        public int LevelID { get; set; }
    }
}
