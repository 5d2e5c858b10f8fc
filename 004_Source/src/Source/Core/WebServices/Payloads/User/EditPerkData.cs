using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The perk to equip.
    /// </summary>
    public sealed class EditPerkData
    {
        [JsonProperty("perk_id")]
        public int PerkID { get; set; }
    }
}
