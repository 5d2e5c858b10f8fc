using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Clan
{
    /// <summary>
    /// The clan name searched for.
    /// </summary>
    public sealed class SearchClanData
    {
        [JsonProperty("clan_name")]
        public string ClanName { get; set; }
    }
}
