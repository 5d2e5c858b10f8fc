using Newtonsoft.Json;
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Answer to the ID logout.
    /// </summary>
    public sealed class AccountLogoutResponse : Response
    {
        [JsonProperty("data")]
        public AccountLogoutResponseData Data { get; set; }
    }
}
