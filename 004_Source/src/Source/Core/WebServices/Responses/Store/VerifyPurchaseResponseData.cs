using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Store
{
    /// <summary>
    /// The order the purchase goes under, and what the store names it.
    /// </summary>
    public sealed class VerifyPurchaseResponseData
    {
        [JsonProperty("order_id")]
        public ulong OrderID { get; set; }

        [JsonProperty("transaction_id")]
        public string TransactionID { get; set; }
    }
}
