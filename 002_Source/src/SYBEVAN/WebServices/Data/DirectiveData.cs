/*
 * Holds one directive record read from JSON through Newtonsoft property names, and turns its two
 * requirement strings into enum values. Archetype and Subtype are ignored by JSON and set only by
 * CacheStringsToEnums, so until that runs after deserialization both keep their default enum
 * values. A string that matches no case is logged as an error and leaves the property as it was.
 */
using System;
using Newtonsoft.Json;
using SYBEVAN.Logging;
using Source.Core.WebServices.Data;

namespace SYBEVAN.WebServices.Data
{
    [Serializable]
    public sealed class DirectiveData : BaseAssetData
    {
        [JsonProperty("asset")]
        public String Asset { get; set; }

        [JsonProperty("requirement_type")]
        internal String RequirementType { get; set; }
        
        [JsonProperty("requirement_obj_type")]
        internal String RequirementObjType { get; set; }
        
        [JsonProperty("requirement_obj_id")]
        public Int32 RequirementObjID { get; set; }
        
        /// <summary>
        /// The three numbered groups of requirement amount, gold reward and cooldown hours come
        /// from parallel JSON fields with the suffixes 1 to 3.
        /// </summary>
        [JsonProperty("requirement_amount1")]
        public Int32 Amount1 { get; set; }
        
        [JsonProperty("reward_gold1")]
        public Int32 Reward1 { get; set; }
        
        [JsonProperty("cooldown_hours1")]
        public Int32 CooldownHours1 { get; set; }

        [JsonProperty("requirement_amount2")]
        public Int32 Amount2 { get; set; }
        
        [JsonProperty("reward_gold2")]
        public Int32 Reward2 { get; set; }
        
        [JsonProperty("cooldown_hours2")]
        public Int32 CooldownHours2 { get; set; }
        
        [JsonProperty("requirement_amount3")]
        public Int32 Amount3 { get; set; }
        
        [JsonProperty("reward_gold3")]
        public Int32 Reward3 { get; set; }
        
        [JsonProperty("cooldown_hours3")]
        public Int32 CooldownHours3 { get; set; }
        
        /// <summary>
        /// Not serialized; filled only from RequirementType when CacheStringsToEnums runs.
        /// </summary>
        [JsonIgnore]
        public DirectiveArchetype Archetype { get; private set; }

        [JsonIgnore]
        public DirectiveSubtype Subtype { get; private set; }
        
        /// <summary>
        /// Matching is exact and case-sensitive, so "Kills" falls to the default branch. The logger
        /// must not be null whenever a string fails to match, since it is called there without a
        /// null check.
        /// </summary>
        internal void CacheStringsToEnums(ISBMLog logger)
        {
            switch (RequirementType)
            {
                case "kills":    Archetype = DirectiveArchetype.Kills;        break;
                case "assists":  Archetype = DirectiveArchetype.Assists;      break;
                case "medals":   Archetype = DirectiveArchetype.MedalsEarned; break;
                case "rounds":   Archetype = DirectiveArchetype.RoundsPlayed; break;
                case "wins":     Archetype = DirectiveArchetype.RoundsWon;    break;
                default:         logger.LogError($"Field RequirementType: {RequirementType} could not be mapped to the Archetype enum!"); break;
            }

            // A null or empty object type counts as having no subtype rather than as an error; any
            // other unknown value keeps Subtype at its previous value.
            switch (RequirementObjType)
            {
                case null:
                case "":            Subtype = DirectiveSubtype.None;       break;
                case "gamemode":    Subtype = DirectiveSubtype.GameMode;   break;
                case "weaponslot":  Subtype = DirectiveSubtype.WeaponSlot; break;
                case "weapon":      Subtype = DirectiveSubtype.Weapon;     break;
                case "medal":       Subtype = DirectiveSubtype.Medal;      break;
                default:            logger.LogError($"Field RequirementObjType: {RequirementObjType} could not be mapped to the Subtype enum!"); break;
            }
        }
    }
}
