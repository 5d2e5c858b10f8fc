using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Game
{
    /// <summary>
    /// Body of joining a room by its code.
    /// </summary>
    public sealed class JoinGameRoomPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public GameRoom Data { get; set; }
    }
}
