using Newtonsoft.Json;

namespace Source.Core.WebServices
{
    /// <summary>
    /// The ID a login code was sent for.
    /// </summary>
    public sealed class AccountLoginResponseData
    {
        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        [JsonProperty("code_sent")]
        public bool CodeSent { get; set; }
    }
}
