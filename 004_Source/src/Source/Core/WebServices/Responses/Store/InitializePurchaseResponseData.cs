using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Store
{
    /// <summary>
    /// The order the purchase goes under and the bundle it buys.
    /// </summary>
    public sealed class InitializePurchaseResponseData
    {
        [JsonProperty("order_id")]
        public ulong OrderID { get; set; }

        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }
    }
}
