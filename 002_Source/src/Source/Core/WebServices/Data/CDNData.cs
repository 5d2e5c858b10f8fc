/*
 * Holds a CDN URL and port from JSON; both are strings, so the port is not parsed as a number.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class CDNData
    {
        [JsonProperty("cdn_url")]
        public string CDNURL { get; set; }

        [JsonProperty("cdn_port")]
        public string CDNPort { get; set; }
    }
}
