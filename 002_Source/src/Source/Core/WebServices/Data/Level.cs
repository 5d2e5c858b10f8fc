/*
 * Maps one player level record: a name, an asset, a tier, the XP needed (exposed as XPRequireed)
 * and the gold rewarded, with the id from BaseData.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class Level : BaseData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("tier")]
        public int Tier { get; set; }

        [JsonProperty("xp_required")]
        public int XPRequireed { get; set; }

        [JsonProperty("reward_gold")]
        public int RewardGold { get; set; }
    }
}
