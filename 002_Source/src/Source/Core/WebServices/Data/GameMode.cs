using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    // We need to define a map list that is not a JSON type since we cant deserialize common strings
    // derived from System.Object

    [Serializable]
    public sealed class GameMode : BaseData
    {
        /// <summary>
        /// Not read from JSON; it must be filled in after load from the MapList string.
        /// </summary>
        [JsonIgnore]
        public int[] ParsedMapIDs;

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("max_rounds")]
        public int MaxRounds { get; set; }

        [JsonProperty("time_limit")]
        public int TimeLimit { get; set; }

        [JsonProperty("goal_limit")]
        public int GoalLimit { get; set; }

        [JsonProperty("goal_type")]
        public string GoalType { get; set; }

        /// <summary>
        /// Raw map list string; the setter is internal, so only this assembly can change it.
        /// </summary>
        [JsonProperty("map_list")]
        public string MapList { get; internal set; }

        [JsonProperty("is_teambased")]
        public bool IsTeamBased { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }
    }
}
