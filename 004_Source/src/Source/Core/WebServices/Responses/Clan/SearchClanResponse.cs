using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Clan
{
    /// <summary>
    /// Answer to a clan search or the suggested clans.
    /// </summary>
    public sealed class SearchClanResponse : Response
    {
        [JsonProperty("data")]
        public SearchClanResponseData Data { get; set; }
    }
}
