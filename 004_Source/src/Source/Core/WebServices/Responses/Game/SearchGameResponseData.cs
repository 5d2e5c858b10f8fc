using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Game
{
    /// <summary>
    /// An open game: its room and what is played in it.
    /// </summary>
    public sealed class SearchGameResponseData
    {
        [JsonProperty("room_id")]
        public int RoomID { get; set; }

        [JsonProperty("room_code")]
        public string RoomCode { get; set; }

        [JsonProperty("game_mode_id")]
        public int GameModeID { get; set; }

        [JsonProperty("map_id")]
        public int MapID { get; set; }

        [JsonProperty("current_players")]
        public int CurrentPlayers { get; set; }

        [JsonProperty("max_players")]
        public int MaxPlayers { get; set; }
    }
}
