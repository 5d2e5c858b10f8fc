/*
 * Maps a JSON reply whose data object carries auth, socket_id, channel_name and channel_data, all
 * read as strings through the JsonProperty names.
 */
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Source.Core.WebServices.Responses.User
{
    public sealed class PusherAuthResponse : Response
    {
        [JsonProperty("data")]
        public PusherAuthResponseData Data { get; set; }
    }

    public sealed class PusherAuthResponseData
    {
        [JsonProperty("auth")]
        public string Auth { get; set; }

        [JsonProperty("socket_id")]
        public string SocketID { get; set; }

        [JsonProperty("channel_name")]
        public string ChannelName { get; set; }

        /// <summary>
        /// Kept as a raw string, so callers must parse any structure it holds.
        /// </summary>
        [JsonProperty("channel_data")]
        public string ChannelData { get; set; }
    }
}
