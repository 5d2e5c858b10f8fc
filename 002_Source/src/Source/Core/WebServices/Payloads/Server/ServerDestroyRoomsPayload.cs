/*
 * Nests a ServerDestroyRoomsPayloadData object under the JSON key data.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    public sealed class ServerDestroyRoomsPayload : Payload
    {
        [JsonProperty("data")]
        public ServerDestroyRoomsPayloadData Data { get; set; }
    }
}
