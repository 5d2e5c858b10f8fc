using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Game
{
    /// <summary>
    /// Answer to asking for a game: the connect token of the server to join.
    /// </summary>
    public sealed class JoinGameResponse : Response
    {
        [JsonProperty("data")]
        public string ConnectToken { get; set; }
    }
}
