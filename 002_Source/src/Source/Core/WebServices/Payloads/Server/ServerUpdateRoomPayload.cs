/*
 * Nests a ServerUpdateRoomsPayloadData object under the JSON key data.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    public sealed class ServerUpdateRoomPayload : Payload
    {
        [JsonProperty("data")]
        public ServerUpdateRoomsPayloadData Data { get; set; }
    }
}
