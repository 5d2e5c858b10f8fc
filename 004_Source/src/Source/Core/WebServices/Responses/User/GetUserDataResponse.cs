using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to initializing the session: the player's whole state.
    /// </summary>
    public sealed class GetUserDataResponse : Response
    {
        [JsonProperty("data")]
        public UserData Data { get; set; }
    }
}
