using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Responses.Clan
{
    /// <summary>
    /// The player's clan with its members, as it is after the change.
    /// </summary>
    public sealed class ClanResponseData
    {
        [JsonProperty("clan")]
        public ClanWithMembersData ClanData { get; set; }
    }
}
