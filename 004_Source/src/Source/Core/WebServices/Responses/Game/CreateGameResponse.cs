using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Game
{
    /// <summary>
    /// Answer to creating a custom game: the connect token of its server.
    /// </summary>
    public sealed class CreateGameResponse : Response
    {
        [JsonProperty("data")]
        public string ResponseData { get; set; }
    }
}
