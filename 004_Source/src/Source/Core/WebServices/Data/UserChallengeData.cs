/*
 * Challenge progress from JSON: a challenge id, progress amount, current level and
 * last_level_collected, each a plain int with no checks between them.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class UserChallengeData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public int ID { get; set; }

        [Newtonsoft.Json.JsonProperty("progress_amount")]
        public int ProgressAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("current_level")]
        public int CurrentLevel { get; set; }

        [Newtonsoft.Json.JsonProperty("last_level_collected")]
        public int LastLevelCollected { get; set; }
    }
}
