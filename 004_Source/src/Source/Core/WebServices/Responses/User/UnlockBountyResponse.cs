using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to unlocking or collecting a bounty: what the player received.
    /// </summary>
    public sealed class UnlockBountyResponse : Response
    {
        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
