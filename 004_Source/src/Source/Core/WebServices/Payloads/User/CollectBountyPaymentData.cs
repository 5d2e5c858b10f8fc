using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The currency paid with, by name.
    /// </summary>
    public sealed class CollectBountyPaymentData
    {
        [JsonProperty("currency")]
        public string Currency { get; set; }
    }
}
