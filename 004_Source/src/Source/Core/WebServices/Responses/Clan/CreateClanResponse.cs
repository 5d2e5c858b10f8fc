using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Clan
{
    /// <summary>
    /// Answer to creating a clan: the new clan and what it cost.
    /// </summary>
    public sealed class CreateClanResponse : Response
    {
        [JsonProperty("data")]
        public ClanResponseData Data { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
