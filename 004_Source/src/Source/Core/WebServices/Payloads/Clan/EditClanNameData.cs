using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Clan
{
    /// <summary>
    /// The clan and its new name.
    /// </summary>
    public sealed class EditClanNameData
    {
        [JsonProperty("clan_id")]
        public int ClanID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
