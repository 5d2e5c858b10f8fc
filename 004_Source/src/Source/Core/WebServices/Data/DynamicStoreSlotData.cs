/*
 * One slot of the user's dynamic store as read from JSON: the slot id, whether it is purchased,
 * and bundle, item, item type and amount values.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public class DynamicStoreSlotData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public int ID { get; set; }

        [Newtonsoft.Json.JsonProperty("is_purchased")]
        public Boolean IsPurchased { get; set; }

        [Newtonsoft.Json.JsonProperty("bundle_id")]
        public int BundleID { get; set; }

        [Newtonsoft.Json.JsonProperty("item_id")]
        public int ItemID { get; set; }

        /// <summary>
        /// Bound to item_type and held as a plain numeric id, not an enum.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("item_type")]
        public int ItemTypeID { get; set; }

        [Newtonsoft.Json.JsonProperty("item_amount")]
        public int Amount { get; set; }
    }
}
