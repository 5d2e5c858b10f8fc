using Newtonsoft.Json;

namespace Source.Core.WebServices
{
    /// <summary>
    /// The ID registered; a code is then sent to verify it.
    /// </summary>
    public sealed class AccountRegisterResponseData
    {
        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        [JsonProperty("code_sent")]
        public bool CodeSent { get; set; }
    }
}
