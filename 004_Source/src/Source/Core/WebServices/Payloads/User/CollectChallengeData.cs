using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The challenge collected.
    /// </summary>
    public sealed class CollectChallengeData
    {
        [JsonProperty("id")]
        public int ID { get; set; }
    }
}
