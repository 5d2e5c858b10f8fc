using Newtonsoft.Json;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Whether the code was good, and the ID login it gives.
    /// </summary>
    public sealed class AccountVerifyResponseData
    {
        [JsonProperty("code_expired")]
        public bool CodeExpired { get; set; }

        [JsonProperty("code_invalid")]
        public bool CodeInvalid { get; set; }

        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        [JsonProperty("midator_token")]
        public string MidatorToken { get; set; }
    }
}
