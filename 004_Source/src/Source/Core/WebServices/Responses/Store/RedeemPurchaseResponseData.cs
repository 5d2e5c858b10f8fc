using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Store
{
    /// <summary>
    /// The order the purchase goes under.
    /// </summary>
    public sealed class RedeemPurchaseResponseData
    {
        [JsonProperty("order_id")]
        public ulong OrderID { get; set; }
    }
}
