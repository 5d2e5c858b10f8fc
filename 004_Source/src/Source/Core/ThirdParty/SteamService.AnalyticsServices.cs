/*
 * Holds one weapon ingredient entry, serialized to JSON under the short keys id and amt.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.ThirdParty
{
    [Serializable]
    public class AnalyticsWeaponIngredient
    {
        [JsonProperty("id")]
        public int ID { get; set; }
        
        [JsonProperty("amt")]
        public int Amount { get; set; }
    }
}
