/*
 * Reads the server authentication reply from data into a ServerAuthResponsePayload.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Server
{

    public sealed class AuthenticateServerResponse : Response
    {
        [JsonProperty("data")]
        public ServerAuthResponsePayload Data { get; set; }
    }
}
