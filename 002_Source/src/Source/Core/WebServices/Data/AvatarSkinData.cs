/*
 * Maps one avatar skin record from JSON, linked to an avatar type through type_id and to an avatar
 * through avatar_id, with its id inherited from BaseData.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    public sealed class AvatarSkinData : BaseData
    {
        [JsonProperty("type_id")]
        public int AvatarTypeID { get; set; }

        [JsonProperty("avatar_id")]
        public int AvatarID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("rarity_id")]
        public int RarityID { get; set; }

        [JsonProperty("store_bundle_id")]
        public int BundleID { get; set; }

        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("game_version")]
        public int GameVersion { get; set; }
    }
}
