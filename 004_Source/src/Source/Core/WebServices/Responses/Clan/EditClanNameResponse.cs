using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Clan
{
    /// <summary>
    /// Answer to renaming the player's clan: the clan and what it cost.
    /// </summary>
    public sealed class EditClanNameResponse : Response
    {
        [JsonProperty("data")]
        public ClanResponseData Data { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
