using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to asking for another player's data.
    /// </summary>
    public sealed class UserDataResponse : Response
    {
        [JsonProperty("data")]
        public UserData Data { get; set; }
    }
}
