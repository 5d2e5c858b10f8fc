/*
 * JSON payload for a room update where each field, even IDs and counts, is a string, so room ID 12
 * is sent as "12" and not as the number 12.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
	public struct ServerUpdateRoomsPayloadData
	{
        [JsonProperty("room_id")]
        public string RoomID;
        [JsonProperty("game_mode_id")]
        public string GameModeID;
        [JsonProperty("map_id")]
        public string MapID;
        [JsonProperty("current_players")]
        public string CurrentPlayers;
        [JsonProperty("current_bots")]
        public string CurrentBots;
        [JsonProperty("current_spectators")]
        public string CurrentSpectators;
        [JsonProperty("room_state")]
        public string RoomState;
	}
}
