/*
 * Perk entry from JSON: a perk id, whether the user owns it, and its blueprints_collected count.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class PlayerPerkData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public int ID { get; set; }

        [Newtonsoft.Json.JsonProperty("is_owned")]
        public Boolean IsOwned { get; set; }

        [Newtonsoft.Json.JsonProperty("blueprints_collected")]
        public int BlueprintsCollected { get; set; }
    }
}
