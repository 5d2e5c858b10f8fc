/*
 * Per-user result after scores are submitted: the new level, whether a bounty was won, and
 * inventory changes as a list of InventoryUpdate entries.
 */
using Newtonsoft.Json;


using System.Collections.Generic;

namespace Source.Core.WebServices.Payloads.Server
{
	public struct ServerScoreResponseUserData
	{
        [JsonProperty("user_id")]
        public int UserID;
        [JsonProperty("level_id")]
        public int LevelID;
        [JsonProperty("won_bounty")]
        public bool WonBounty;
        [JsonProperty("inventory")]
        public List<InventoryUpdate> InventoryUpdates;
    }
}
