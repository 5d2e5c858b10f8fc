using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Friend
{
    /// <summary>
    /// Body of inviting friends to a room.
    /// </summary>
    public sealed class GameInvitePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public GameInviteData Data { get; set; }
    }
}
