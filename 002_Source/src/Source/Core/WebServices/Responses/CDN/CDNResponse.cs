/*
 * Adds a CDNData object, read from the data key, to the common Response fields.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Responses.CDN
{

    public sealed class CDNResponse : Response
    {
        [JsonProperty("data")]
        public CDNData Data { get; set; }
    }
}
