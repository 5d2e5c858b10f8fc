/*
 * One named loadout from JSON: its id, its name, and two ids bound to primary_id and secondary_id.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class LoadoutData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public int ID { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public String Name { get; set; }

        [Newtonsoft.Json.JsonProperty("primary_id")]
        public int PrimaryID { get; set; }

        [Newtonsoft.Json.JsonProperty("secondary_id")]
        public int SecondaryID { get; set; }
    }
}
