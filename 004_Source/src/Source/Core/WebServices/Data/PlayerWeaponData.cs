/*
 * Weapon entry from JSON: a weapon id, its weapon_kills count and an amount, with no logic of its
 * own.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class PlayerWeaponData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public int ID { get; set; }
        
        [Newtonsoft.Json.JsonProperty("weapon_kills")]
        public int WeaponKills { get; set; }

        [Newtonsoft.Json.JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
