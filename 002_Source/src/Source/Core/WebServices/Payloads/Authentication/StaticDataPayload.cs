/*
 * Nests a single hash string inside a data object, so the JSON reads data.hash.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    public sealed class StaticDataPayload : Payload
    {
        [JsonProperty("data")]
        public StaticDataHash Data { get; set; }
    }

    public sealed class StaticDataHash
    {
        [JsonProperty("hash")]
        public string Hash { get; set; }
    }
}
