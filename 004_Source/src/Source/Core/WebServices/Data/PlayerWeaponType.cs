/*
 * Progress for one weapon type read from JSON, built on BaseData: blueprints collected, ownership,
 * level, the selected weapon and xp.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class PlayerWeaponType : BaseData
    {
        public PlayerWeaponType()
            : base()
        {
           // Newtonsoft.Json calls this constructor and then sets only the keys present, so a
           // payload without level_id leaves LevelID at 1 rather than 0.
           LevelID = 1;
        }

        [Newtonsoft.Json.JsonProperty("blueprints_collected")]
        public Int32 BluePrintsCollected { get; set; }

        [Newtonsoft.Json.JsonProperty("is_owned")]
        public Boolean IsOwned { get; set; }

        [Newtonsoft.Json.JsonProperty("level_id")]
        public Int32 LevelID { get; set; }

        [Newtonsoft.Json.JsonProperty("weapon_selected")]
        public Int32 WeaponSelected { get; set; }

        [Newtonsoft.Json.JsonProperty("xp")]
        public Int32 XP { get; set; }
    }
}
