/*
 * Gives a new clan's fields under their JSON keys; CreateClanPayload sends it as data beside the
 * player's credentials, and EditClanData repeats these settings without name and tag.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Payloads.Clan
{
    /// <summary>
    /// The new clan.
    /// </summary>
    public sealed class CreateClanData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("tag")]
        public string Tag { get; set; }

        [JsonProperty("motto")]
        public string Motto { get; set; }

        [JsonProperty("min_valor")]
        public int MinValor { get; set; }

        [JsonProperty("location_id")]
        public int LocationID { get; set; }

        [JsonProperty("clan_type")]
        public ClanType ClanType { get; set; }

        [JsonProperty("tag_symbol")]
        public int TagSymbol { get; set; }

        /// <summary>
        /// Two separate colour values, each a plain int, sent under the same keys on edit.
        /// </summary>
        [JsonProperty("tag_color1")]
        public int TagColor1 { get; set; }

        [JsonProperty("tag_color2")]
        public int TagColor2 { get; set; }
    }
}
