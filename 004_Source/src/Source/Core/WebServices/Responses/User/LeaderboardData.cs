using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// The current season with its player and clan rankings.
    /// </summary>
    public sealed class LeaderboardData
    {
        [JsonProperty("valor")]
        public int Valor { get; set; }

        [JsonProperty("season")]
        public SeasonData SeasonData { get; set; }

        [JsonProperty("users")]
        public UserProfile[] Users { get; set; }

        [JsonProperty("clans")]
        public ClanProfile[] Clans { get; set; }
    }
}
