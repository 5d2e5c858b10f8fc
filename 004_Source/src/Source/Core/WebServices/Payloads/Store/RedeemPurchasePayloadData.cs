/*
 * Data block naming an order to redeem, by its order ID and its transaction ID.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Store
{
    /// <summary>
    /// The order redeemed.
    /// </summary>
    public sealed class RedeemPurchasePayloadData
    {
        /// <summary>
        /// A ulong, the same type as the order IDs in the store response data.
        /// </summary>
        [JsonProperty("order_id")]
        public ulong OrderID { get; set; }

        [JsonProperty("transaction_id")]
        public string TransactionID { get; set; }
    }
}
