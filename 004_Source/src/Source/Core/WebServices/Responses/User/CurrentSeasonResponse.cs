using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to asking for the current leaderboard season.
    /// </summary>
    public sealed class CurrentSeasonResponse : Response
    {
        [JsonProperty("data")]
        public LeaderboardData Data { get; set; }
    }
}
