using Newtonsoft.Json;
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Answer to account access: the session credentials.
    /// </summary>
    public sealed class AccountAccessResponse : Response
    {
        [JsonProperty("data")]
        public AccountAccessData Data { get; set; }
    }
}
