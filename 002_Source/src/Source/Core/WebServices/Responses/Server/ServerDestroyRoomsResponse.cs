/*
 * Reads a list of ServerDestroyRoomInfo entries from the data key, on top of the common Response
 * fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Server
{
    public sealed class ServerDestroyRoomsResponse : Response
    {
        [JsonProperty("data")]
        public List<ServerDestroyRoomInfo> Data { get; set; }
    }
}
