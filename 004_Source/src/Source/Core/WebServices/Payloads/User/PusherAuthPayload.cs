/*
 * Describes a JSON body with a data object holding socket_id and channel_name plus an auth object;
 * the JsonProperty attributes map each key to its property.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class PusherAuthPayload : Payload
    {
        [JsonProperty("data")]
        public PusherAuthData Data { get; set; }

        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }

    public sealed class PusherAuthData
    {
        [JsonProperty("socket_id")]
        public string SocketID { get; set; }

        [JsonProperty("channel_name")]
        public string ChannelName { get; set; }
    }


}
