using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// The season rewards waiting, and the changes made by giving them.
    /// </summary>
    public sealed class PendingRewardsResponseData
    {
        [JsonProperty("items")]
        public PendingRewardData[] Items { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
