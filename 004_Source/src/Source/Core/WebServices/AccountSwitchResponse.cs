using Newtonsoft.Json;
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Answer to the account switch.
    /// </summary>
    public sealed class AccountSwitchResponse : Response
    {
        [JsonProperty("data")]
        public AccountSwitchResponseData Data { get; set; }
    }
}
