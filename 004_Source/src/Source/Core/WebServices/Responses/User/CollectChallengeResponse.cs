using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to collecting a challenge: what the player received.
    /// </summary>
    public sealed class CollectChallengeResponse : Response
    {
        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
