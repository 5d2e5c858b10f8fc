/*
 * Reads a StaticData object from data; the property is named StaticData, not Data.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Responses.Static
{

    public sealed class StaticDataResponse : Response
    {
        [JsonProperty("data")]
        public StaticData StaticData { get; set; }
    }

}
