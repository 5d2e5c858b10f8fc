using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Game
{
    /// <summary>
    /// Body of joining a room by its ID.
    /// </summary>
    public sealed class JoinGameRoomIDPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public GameRoomID Data { get; set; }
    }
}
