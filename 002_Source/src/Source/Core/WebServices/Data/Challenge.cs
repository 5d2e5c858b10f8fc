/*
 * Maps one challenge record from JSON: its category, level counts, a requirement given as type,
 * amount and multiplier, and a reward given as gold, multiplier and badge id, with the description
 * and bundle name from BaseAssetData.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class Challenge : BaseAssetData
    {
        [JsonProperty("category_id")]
        public int CategoryID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("levels")]
        public int Levels { get; set; }

        [JsonProperty("challenge_levels")]
        public int ChallengeLevels { get; set; }

        [JsonProperty("requirement_type")]
        public string RequirementType { get; set; }

        [JsonProperty("requirement_amount")]
        public int RequirementAmount { get; set; }

        /// <summary>
        /// The multipliers are floats while the base amounts are ints, and nothing in this class
        /// combines them.
        /// </summary>
        [JsonProperty("requirement_multiplier")]
        public float RequirementMultiplier { get; set; }

        [JsonProperty("reward_gold")]
        public int RewardGold { get; set; }

        [JsonProperty("reward_multiplier")]
        public float RewardMultiplier { get; set; }

        [JsonProperty("reward_badge_id")]
        public int RewardBadgeID { get; set; }
    }

}
