using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The bounty slot and how it is paid for.
    /// </summary>
    public sealed class CollectBountyData
    {
        [JsonProperty("slot_id")]
        public int SlotID { get; set; }

        [JsonProperty("payment")]
        public CollectBountyPaymentData Payment { get; set; }
    }
}
