using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Game
{
    /// <summary>
    /// The room joined.
    /// </summary>
    public sealed class GameRoomID
    {
        [JsonProperty("room_id")]
        public int RoomID { get; set; }
    }
}
