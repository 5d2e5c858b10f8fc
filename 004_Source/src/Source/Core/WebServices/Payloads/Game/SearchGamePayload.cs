using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Game
{
    /// <summary>
    /// Body of searching the open games of a region.
    /// </summary>
    public sealed class SearchGamePayload : Payload
    {
        /// <summary>
        /// The region searched.
        /// </summary>
        public sealed class DataPayload
        {
            [JsonProperty("region")]
            public string Region { get; set; }
        }

        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public DataPayload Data { get; set; }
    }
}
