/*
 * Sends a plain list of integers under data, with no wrapper object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    public sealed class ServerDisconnectUserPayload : Payload
    {
        [JsonProperty("data")]
        public List<int> Data { get; set; }
    }
}
