/*
 * Reads a single bool from data instead of an object.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Server
{
    public sealed class ServerUpdateRoomResponse : Response
    {
        [JsonProperty("data")]
        public bool Data { get; set; }
    }
}
