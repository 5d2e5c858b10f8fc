/*
 * Maps one medal record from JSON, tied to a MedalCategory through category_id and to a challenge
 * through challenge_id, with an XP multiplier, a priority and two display flags; the description
 * and bundle name come from BaseAssetData.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class Medal : BaseAssetData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        // Foreign Key to MedalCategory.id
        [JsonProperty("category_id")]
        public int CategoryID { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("xp_multiplier")]
        public float XPMultiplier { get; set; }

        [JsonProperty("priority")]
        public int Priority { get; set; }

        [JsonProperty("challenge_id")]
        public int ChallengeID { get; set; }

        [JsonProperty("is_mystery")]
        public bool IsMystery { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }

    }
}
