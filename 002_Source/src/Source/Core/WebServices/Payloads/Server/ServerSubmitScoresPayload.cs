/*
 * Nests score data under data; Data is a public field rather than a property.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{

    public sealed class ServerSubmitScoresPayload : Payload
    {
        [JsonProperty("data")]
        public ServerSubmitScoresPayloadData Data;
    }
}
