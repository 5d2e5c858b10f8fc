using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to recycling a weapon.
    /// </summary>
    public sealed class WeaponRecycledResponse : Response
    {
        [JsonProperty("data")]
        public InventoryUpdateData Data { get; set; }
    }
}
