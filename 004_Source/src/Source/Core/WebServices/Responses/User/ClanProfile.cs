/*
 * One row of LeaderboardData.Clans, filled by Newtonsoft.Json from snake_case keys.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// One clan's leaderboard row.
    /// </summary>
    public sealed class ClanProfile
    {
        /// <summary>
        /// Unlike the other properties, this one is named in lowercase, so code that reads it must
        /// use rank.
        /// </summary>
        [JsonProperty("rank")]
        public int rank { get; set; }

        [JsonProperty("valor")]
        public int Valor { get; set; }

        [JsonProperty("clan_id")]
        public int ClanID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("member_amount")]
        public int MemberAmount { get; set; }

        [JsonProperty("tag")]
        public string Tag { get; set; }

        /// <summary>
        /// TagSymbol, TagColor1 and TagColor2 arrive as plain ints, and this class does not map
        /// them to symbols or colors.
        /// </summary>
        [JsonProperty("tag_symbol")]
        public int TagSymbol { get; set; }

        [JsonProperty("tag_color1")]
        public int TagColor1 { get; set; }

        [JsonProperty("tag_color2")]
        public int TagColor2 { get; set; }
    }
}
