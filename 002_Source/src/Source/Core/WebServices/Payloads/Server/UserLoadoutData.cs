/*
 * A loadout ID with its primary and secondary IDs, serialized under snake_case keys.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    public struct UserLoadoutData
	{
        [JsonProperty("id")]
        public int ID;
        [JsonProperty("primary_id")]
        public int PrimaryID;
        [JsonProperty("secondary_id")]
        public int SecondaryID;
	}
}
