using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Game
{
    /// <summary>
    /// The room code, and whether to join even when the room is full of players.
    /// </summary>
    public sealed class GameRoom
    {
        [JsonProperty("room_code")]
        public string RoomCode { get; set; }

        [JsonProperty("force_join")]
        public bool ForceJoin { get; set; }
    }
}
