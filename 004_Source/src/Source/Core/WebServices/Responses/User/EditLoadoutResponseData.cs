/*
 * Data of EditLoadoutResponse: the loadout ID with the IDs of its primary and secondary weapons,
 * read from snake_case keys.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// The edited loadout.
    /// </summary>
    public sealed class EditLoadoutResponseData
    {
        [JsonProperty("loadout_id")]
        public int LoadoutID { get; set; }

        [JsonProperty("primary_id")]
        public int PrimaryID { get; set; }

        [JsonProperty("secondary_id")]
        public int SecondaryID { get; set; }
    }
}
