/*
 * Builds the request body for creating rooms, which is a list of room descriptions nested as
 * data.room_list. Each ServerCreateRoomInfo names the server, playlist, game mode and map, the
 * host, the player and spectator limits and the privacy flags. ServerRoomInfo on the response side
 * shares most of these keys, drops server_id and adds room_id and room_code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    public sealed class ServerCreateRoomInfo
    {
        [JsonProperty("room_name")]
        public string RoomName { get; set; }

        [JsonProperty("server_id")]
        public int ServerID { get; set; }

        [JsonProperty("playlist_id")]
        public int PlaylistID { get; set; }

        [JsonProperty("game_mode_id")]
        public int GameModeID { get; set; }

        [JsonProperty("map_id")]
        public int MapID { get; set; }

        /// <summary>
        /// The owner_id key is exposed as HostID.
        /// </summary>
        [JsonProperty("owner_id")]
        public int HostID { get; set; }

        [JsonProperty("min_players")]
        public int MinPlayers { get; set; }

        [JsonProperty("max_players")]
        public int MaxPlayers { get; set; }

        [JsonProperty("max_spectators")]
        public int MaxSpectators { get; set; }

        [JsonProperty("is_private")]
        public bool IsPrivate { get; set; }

        [JsonProperty("is_custom")]
        public bool IsCustom { get; set; }

        [JsonProperty("allow_spectators")]
        public bool AllowSpectators { get; set; }
    }

    public sealed class ServerCreateRoomsPayloadData
    {
        /// <summary>
        /// RoomList is a public field rather than a property; Newtonsoft binds it the same way, and
        /// it stays null until assigned.
        /// </summary>
        [JsonProperty("room_list")]
        public List<ServerCreateRoomInfo> RoomList;
    }

    public sealed class ServerCreateRoomsPayload : Payload
    {
        [JsonProperty("data")]
        public ServerCreateRoomsPayloadData Data { get; set; }
    }
}
