/*
 * Holds one avatar record read from JSON, with each property bound to a snake_case key; the id,
 * description and the non-serialized bundle name come from BaseAssetData and BaseData.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class Avatar : BaseAssetData
    {
        [JsonProperty("type_id")]
        public int AvatarTypeID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("rarity_id")]
        public int RarityID { get; set; }

        [JsonProperty("level_id")]
        public int LevelID { get; set; }

        [JsonProperty("store_bundle_id")]
        public int BundleID { get; set; }

        [JsonProperty("in_packs")]
        public int InPacks { get; set; }

        /// <summary>
        /// These three flags are typed as int, unlike the bool flags on the skin and jet trail
        /// records.
        /// </summary>
        [JsonProperty("is_mystery")]
        public int IsMystery { get; set; }

        [JsonProperty("is_visible")]
        public int IsVisible { get; set; }

        [JsonProperty("is_enabled")]
        public int IsEnabled { get; set; }

        [JsonProperty("game_version")]
        public int GameVersion { get; set; }
    }

}
