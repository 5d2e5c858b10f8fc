using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses
{
    /// <summary>
    /// Answer to collecting, skipping or refreshing directives: the changes to the player's directives and items.
    /// </summary>
    public sealed class DirectiveResponse : Response
    {
        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdate { get; set; }
    }
}
