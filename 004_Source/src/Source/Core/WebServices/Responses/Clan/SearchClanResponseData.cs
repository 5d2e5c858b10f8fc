/*
 * Data block of SearchClanResponse, deserialized from a JSON object whose "clans" key holds an
 * array.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Responses.Clan
{
    /// <summary>
    /// The clans found.
    /// </summary>
    public sealed class SearchClanResponseData
    {
        [JsonProperty("clans")]
        public ClanData[] Clans { get; set; }
    }
}
