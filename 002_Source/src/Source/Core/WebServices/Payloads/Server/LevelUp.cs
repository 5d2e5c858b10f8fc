/*
 * JSON structs for a reached level and its unlocks; each unlock names its kind as a free-form
 * string and gives an item ID.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Source.Core.WebServices.Payloads.Server
{
	public struct LevelUp
	{
        [JsonProperty("level_id")]
        public int LevelID;
        [JsonProperty("unlocks")]
        public List<LevelUpUnlock> Unlocks;
	}

	public struct LevelUpUnlock
	{
        [JsonProperty("type")]
        public string Type;
        [JsonProperty("item_id")]
        public int ItemID;
    }
}
