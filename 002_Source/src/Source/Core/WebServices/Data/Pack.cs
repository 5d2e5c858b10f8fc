/*
 * Maps one pack record: the rarity_id number binds to a BountyRarity value, and the opening time
 * is given as total minutes plus a cost for each interval of minutes.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{    
    [Serializable]
    public sealed class Pack : BaseData
    {
        [JsonProperty("rarity_id")]
        public BountyRarity Rarity { get; set; }

        [JsonProperty("open_time_in_minutes")]
        public int OpenTimeInMinutes { get; set; }

        [JsonProperty("minutes_per_interval")]
        public int MinutesPerInterval { get; set; }

        [JsonProperty("cost_per_interval")]
        public int CostPerInterval { get; set; }
    }
}
