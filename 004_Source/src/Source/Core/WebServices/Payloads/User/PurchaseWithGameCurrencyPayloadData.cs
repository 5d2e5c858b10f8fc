using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The bundle bought and the currency, as its bundle item type.
    /// </summary>
    public sealed class PurchaseWithGameCurrencyPayloadData
    {
        [JsonProperty("currency")]
        public int Currency { get; set; }

        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }
    }
}
