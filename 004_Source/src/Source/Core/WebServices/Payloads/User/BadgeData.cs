using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The badge to show.
    /// </summary>
    public sealed class BadgeData
    {
        [JsonProperty("badge_id")]
        public int BadgeID { get; set; }
    }
}
