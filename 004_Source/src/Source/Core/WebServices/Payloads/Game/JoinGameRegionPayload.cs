using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Game
{
    /// <summary>
    /// Body of asking for a game of a playlist in a region.
    /// </summary>
    public sealed class JoinGameRegionPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public GameRegion Data { get; set; }
    }
}
