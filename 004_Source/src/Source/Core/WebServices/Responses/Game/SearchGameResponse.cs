using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Game
{
    /// <summary>
    /// Answer to searching the open games of a region.
    /// </summary>
    public sealed class SearchGameResponse : Response
    {
        [JsonProperty("data")]
        public SearchGameResponseData[] Data { get; set; }
    }
}
