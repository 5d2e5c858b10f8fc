/*
 * Builds a custom game body: the nested Data class holds the game settings, and one instance of it
 * goes under data beside the credentials under auth.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Game
{
    /// <summary>
    /// Body of creating a custom game.
    /// </summary>
    public sealed class CreateGamePayload : Payload
    {
        /// <summary>
        /// The custom game asked for.
        /// </summary>
        public sealed class Data
        {
            [JsonProperty("region")]
            public string Region { get; set; }

            [JsonProperty("game_mode_id")]
            public int GameModeID { get; set; }

            [JsonProperty("map_id")]
            public int MapID { get; set; }

            [JsonProperty("max_players")]
            public int MaxPlayers { get; set; }

            [JsonProperty("is_private")]
            public bool IsPrivate { get; set; }

            [JsonProperty("allow_spectators")]
            public bool AllowSpectators { get; set; }
        }

        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        /// <summary>
        /// Named PayloadData because a member cannot share the name of the nested Data type in the
        /// same class; the JSON key stays data.
        /// </summary>
        [JsonProperty("data")]
        public Data PayloadData { get; set; }
    }
}
