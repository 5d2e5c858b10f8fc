using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace SYBEVAN.WebServices.Data
{
    [Serializable]
    public sealed class WeaponTypeResponseData
    {
        [JsonProperty("id")]
        public Int32 ID { get; set; }
        
        [JsonProperty("blueprints_collected")]
        public Int32 BlueprintsCollected { get; set; }

        [JsonProperty("is_owned")]
        public Boolean IsOwned { get; set; }

        [JsonProperty("level_id")]
        public Int32 LevelID { get; set; }

        [JsonProperty("weapon_selected")]
        public Int32 WeaponSelected { get; set; }
    }
    
    [Serializable]
    public class StoreBundleCategoryData : BaseData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sort_order")]
        public int SortOrder { get; set; }
    }
    
    [Serializable]
    public class StoreBundleItemData
    {
        [JsonProperty("item_id")]
        public int ItemID { get; set; }

        [JsonProperty("item_type_id")]
        public int ItemTypeID { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }

        /// <summary>
        /// Folds the three fields together by multiplying by 397 and XOR-ing each in turn, so that
        /// bundles with the same contents hash the same. Overflow simply wraps, since the build
        /// does not check arithmetic by default.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = ItemID;

            hashCode *= 397;
            hashCode ^= ItemTypeID;

            hashCode *= 397;
            hashCode ^= Amount;

            return hashCode;
        }
    }
    
    /// <summary>
    /// Used to store data created in the editor from the game's editor data.
    /// </summary>
    /// <seealso cref="BaseData" />
    [Serializable]
    public class StoreBundleData : BaseData
    {
        /// <summary>
        /// Category id which marks if a bundle is a paragon bundle.
        /// </summary>
        public const Int32 ParagonCategoryID = 1;
        
        /// <summary>
        /// Category id which marks if a bundle is a gold bundle.
        /// </summary>
        public const Int32 GoldCategoryID = 2;
        
        /// <summary>
        /// Category id which marks if a bundle is from a game mode.
        /// </summary>
        public const Int32 DynamicCategoryID = 3;

        /// <summary>
        /// The server spells this key in upper case, unlike the other fields.
        /// </summary>
        [JsonProperty("SKU")]
        public String SKU { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("category_id")]
        public Int32 CategoryID { get; set; }

        /// <summary>
        /// Kept as a string, so the USD price arrives already formatted and is never parsed here.
        /// </summary>
        [JsonProperty("price_usd")]
        public String PriceUSD { get; set; }

        [JsonProperty("price_paragon")]
        public Int32 PriceParagon { get; set; }

        [JsonProperty("price_gold")]
        public Int32 PriceGold { get; set; }
        
        [JsonProperty("itunes_id")]
        public String ITunesID { get; set; }

        [JsonProperty("google_id")]
        public String GoogleID { get; set; }

        [JsonProperty("steam_id")]
        public String SteamID { get; set; }

        [JsonProperty("asset_id")]
        public Int32 AssetID { get; set; }

        [JsonProperty("items")]
        public List<StoreBundleItemData> Items { get; set; }
    }
}
