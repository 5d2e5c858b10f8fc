/*
 * Nests a game version and a client ip under data, with AuthIP written as client_ip; because
 * ServerAuthData is a struct, Data is never null.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    public struct ServerAuthData
    {
        [JsonProperty("game_version")]
        public int GameVersion { get; set; }

        [JsonProperty("client_ip")]
        public string AuthIP { get; set; }
    }

    public sealed class ServerAuthPayload : Payload
    {
        [JsonProperty("data")]
        public ServerAuthData Data { get; set; }
    }
}
