using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// What a pending reward carries; a "season" reward names the ended season, the player's
    /// valor and ranking in it and the rewards earned.
    /// </summary>
    public sealed class PendingRewardPayload
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("season_id")]
        public int SeasonID { get; set; }

        [JsonProperty("season_name")]
        public string SeasonName { get; set; }

        [JsonProperty("valor")]
        public int Valor { get; set; }

        [JsonProperty("ranking")]
        public string Ranking { get; set; }

        [JsonProperty("rewards")]
        public Reward[] Rewards { get; set; }
    }
}
