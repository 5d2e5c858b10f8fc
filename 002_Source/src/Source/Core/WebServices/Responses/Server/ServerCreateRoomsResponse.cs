/*
 * Reads the rooms created by the API as a list of ServerRoomInfo under data. Each entry carries
 * the room id, name and code along with the playlist, game mode and map ids, the player and
 * spectator limits and the owner.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Server
{
    public class ServerRoomInfo
    {
        [JsonProperty("room_id")]
        public int RoomID { get; set; }

        [JsonProperty("room_name")]
        public string RoomName { get; set; }

        [JsonProperty("room_code")]
        public string RoomCode { get; set; }

        [JsonProperty("playlist_id")]
        public int PlaylistID { get; set; }

        [JsonProperty("game_mode_id")]
        public int GameModeID { get; set; }

        [JsonProperty("map_id")]
        public int MapID { get; set; }

        [JsonProperty("min_players")]
        public int MinPlayers { get; set; }

        [JsonProperty("max_players")]
        public int MaxPlayers { get; set; }

        [JsonProperty("max_spectators")]
        public int MaxSpectators { get; set; }

        /// <summary>
        /// owner_id surfaces as HostID, matching the request side.
        /// </summary>
        [JsonProperty("owner_id")]
        public int HostID { get; set; }

        /// <summary>
        /// is_private and is_custom are ints here but bools in ServerCreateRoomInfo, while
        /// allow_spectators is a bool in both.
        /// </summary>
        [JsonProperty("is_private")]
        public int IsPrivate { get; set; }

        [JsonProperty("is_custom")]
        public int IsCustom { get; set; }

        [JsonProperty("allow_spectators")]
        public bool AllowSpectators { get; set; }
    }


    public sealed class ServerCreateRoomsResponse : Response
    {
        [JsonProperty("data")]
        public List<ServerRoomInfo> Data { get; set; }
    }
}
