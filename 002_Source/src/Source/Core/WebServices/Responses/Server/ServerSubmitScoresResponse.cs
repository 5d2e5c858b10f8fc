/*
 * Reads a list of ServerScoreResponseUserData entries from data, on top of the base Response
 * fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Server
{
    public sealed class ServerSubmitScoresResponse : Response
    {
        [JsonProperty("data")]
        public List<ServerScoreResponseUserData> Data { get; set; }
    }
}
