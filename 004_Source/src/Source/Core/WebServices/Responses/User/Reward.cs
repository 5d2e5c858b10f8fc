using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// One reward: its type ("badge", "gold", ...), the ID of the item and the amount.
    /// </summary>
    public sealed class Reward
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
