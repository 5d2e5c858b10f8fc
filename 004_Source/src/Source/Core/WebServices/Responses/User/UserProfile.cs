/*
 * Deserializes one leaderboard entry with Newtonsoft.Json, binding each property to an explicit
 * snake_case key; SeasonData's PreviousWinners reuses it, and the tag fields carry the clan's tag
 * text, symbol and colours as plain ints.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// One player's leaderboard row with the tag of their clan.
    /// </summary>
    public sealed class UserProfile
    {
        /// <summary>
        /// The lower-case property name is bound through its JsonProperty key, so renaming the C#
        /// property alone does not change the JSON it reads.
        /// </summary>
        [JsonProperty("rank")]
        public int rank { get; set; }

        [JsonProperty("valor")]
        public int Valor { get; set; }

        [JsonProperty("user_id")]
        public int UserID { get; set; }

        [JsonProperty("clan_id")]
        public int ClanID { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("level_id")]
        public int LevelID { get; set; }

        [JsonProperty("badge_id")]
        public int BadgeID { get; set; }

        [JsonProperty("avatar_id")]
        public int AvatarID { get; set; }

        [JsonProperty("tag")]
        public string Tag { get; set; }

        [JsonProperty("tag_symbol")]
        public int TagSymbol { get; set; }

        [JsonProperty("tag_color1")]
        public int TagColor1 { get; set; }

        [JsonProperty("tag_color2")]
        public int TagColor2 { get; set; }
    }
}
