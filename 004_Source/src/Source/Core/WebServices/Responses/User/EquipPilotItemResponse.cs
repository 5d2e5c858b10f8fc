using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to equipping pilot items: the changes to the player's items.
    /// </summary>
    public sealed class EquipPilotItemResponse : Response
    {
        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdate { get; set; }
    }
}
