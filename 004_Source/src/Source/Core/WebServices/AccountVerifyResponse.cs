using Newtonsoft.Json;
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Answer to the code verification.
    /// </summary>
    public sealed class AccountVerifyResponse : Response
    {
        [JsonProperty("data")]
        public AccountVerifyResponseData Data { get; set; }
    }
}
