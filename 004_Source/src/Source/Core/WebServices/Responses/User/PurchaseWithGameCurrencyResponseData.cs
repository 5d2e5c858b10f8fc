using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// The bundle bought, the currency paid with and how much of it is left.
    /// </summary>
    public sealed class PurchaseWithGameCurrencyResponseData
    {
        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }

        [JsonProperty("currency")]
        public int Currency { get; set; }

        [JsonProperty("currency_amount_left")]
        public int CurrencyAmountLeft { get; set; }
    }
}
