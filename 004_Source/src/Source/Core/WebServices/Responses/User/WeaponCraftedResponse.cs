using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to crafting a weapon.
    /// </summary>
    public sealed class WeaponCraftedResponse : Response
    {
        [JsonProperty("data")]
        public InventoryUpdateData Data { get; set; }
    }
}
