using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// The perk now equipped.
    /// </summary>
    public sealed class EditPerkResponseData
    {
        [JsonProperty("perk_id")]
        public int PerkID { get; set; }
    }
}
