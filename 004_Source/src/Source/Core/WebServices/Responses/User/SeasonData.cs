using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// A season as the leaderboard returns it: its texts, its time span in server seconds, the
    /// valor it asks for and the previous season's winners.
    /// </summary>
    public sealed class SeasonData
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("snippet")]
        public string Snippet { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("start_date")]
        public long StartDate { get; set; }

        [JsonProperty("end_date")]
        public long EndDate { get; set; }

        [JsonProperty("min_valor")]
        public int MinValor { get; set; }

        [JsonProperty("badge_id")]
        public string BadgeID { get; set; }

        [JsonProperty("paragon")]
        public object Paragon { get; set; }

        [JsonProperty("previous_winners")]
        public UserProfile[] PreviousWinners { get; set; }
    }
}
