using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Responses.Clan
{
    /// <summary>
    /// Answer to asking for a clan: the clan and its members.
    /// </summary>
    public sealed class GetClanDataResponse : Response
    {
        [JsonProperty("data")]
        public ClanWithMembersData Data { get; set; }
    }
}
