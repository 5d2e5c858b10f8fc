using Newtonsoft.Json;
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Answer to the ID registration.
    /// </summary>
    public sealed class AccountRegisterResponse : Response
    {
        [JsonProperty("data")]
        public AccountRegisterResponseData Data { get; set; }
    }
}
