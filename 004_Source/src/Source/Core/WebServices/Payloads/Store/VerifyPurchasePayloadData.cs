/*
 * Data block for verifying a store purchase, filled in from the order and the player's
 * identifiers.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Store
{
    /// <summary>
    /// The order and the store's proof of it.
    /// </summary>
    public sealed class VerifyPurchasePayloadData
    {
        [JsonProperty("retailer")]
        public string Retailer { get; set; }

        /// <summary>
        /// A ulong, matching InitializePurchaseResponseData.OrderID, which names the order being
        /// verified.
        /// </summary>
        [JsonProperty("order_id")]
        public ulong OrderID { get; set; }

        [JsonProperty("receipt")]
        public string Receipt { get; set; }

        [JsonProperty("transaction_id")]
        public string TransactionID { get; set; }

        [JsonProperty("apps_flyer_id")]
        public string AppsFlyerID { get; set; }

        [JsonProperty("advertising_id")]
        public string AdvertisingID { get; set; }

        /// <summary>
        /// A ulong, as in InitializePurchasePayloadData.
        /// </summary>
        [JsonProperty("steam_id")]
        public ulong SteamID { get; set; }

        /// <summary>
        /// An int, as in InitializePurchasePayloadData.
        /// </summary>
        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }
    }
}
