using Newtonsoft.Json;
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Answer to the ID login request; the code is then sent to the player.
    /// </summary>
    public sealed class AccountLoginResponse : Response
    {
        [JsonProperty("data")]
        public AccountLoginResponseData Data { get; set; }
    }
}
