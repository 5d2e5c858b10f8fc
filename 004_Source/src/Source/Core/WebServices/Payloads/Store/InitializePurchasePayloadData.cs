using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Store
{
    /// <summary>
    /// The bundle, the store it is bought in and, for Steam, the buyer.
    /// </summary>
    public sealed class InitializePurchasePayloadData
    {
        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }

        [JsonProperty("retailer")]
        public string Retailer { get; set; }

        [JsonProperty("steam_id")]
        public ulong SteamID { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }
    }
}
