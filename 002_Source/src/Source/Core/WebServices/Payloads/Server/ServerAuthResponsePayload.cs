/*
 * Holds the client ip, game version and server id that AuthenticateServerResponse reads from its
 * data key.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    public sealed class ServerAuthResponsePayload : Payload
    {
        [JsonProperty("client_ip")]
        public string ClientIP { get; set; }

        [JsonProperty("game_version")]
        public int GameVersion { get; set; }

        [JsonProperty("server_id")]
        public int ServerID { get; set; }
    }
}
