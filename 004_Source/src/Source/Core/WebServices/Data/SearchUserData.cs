using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    /// <summary>
    /// A user search: the alias asked for, and for each hit the user and their clan.
    /// </summary>
    public sealed class SearchUserData
    {
        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("user")]
        public ProfileData User { get; set; }

        [JsonProperty("clan")]
        public ClanData Clan { get; set; }
    }
}
