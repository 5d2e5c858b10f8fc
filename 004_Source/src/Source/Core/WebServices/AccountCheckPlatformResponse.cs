using Newtonsoft.Json;
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Answer to the platform check.
    /// </summary>
    public sealed class AccountCheckPlatformResponse : Response
    {
        [JsonProperty("data")]
        public AccountCheckPlatformResponseData Data { get; set; }
    }
}
