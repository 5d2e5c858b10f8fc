/*
 * Maps one badge record from JSON: it is tied to a badge category through category_id and carries
 * a name, an asset string, rarity and level ids and two bool display flags, with its id from
 * BaseData.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class Badge : BaseData
    {
        [JsonProperty("category_id")]
        public int CategoryID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("rarity_id")]
        public int RarityID { get; set; }

        [JsonProperty("level_id")]
        public int LevelID { get; set; }

        [JsonProperty("is_mystery")]
        public bool IsMystery { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }
    }

}
