using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The bounty slot acted on.
    /// </summary>
    public sealed class BountyData
    {
        [JsonProperty("slot_id")]
        public int SlotID { get; set; }
    }
}
