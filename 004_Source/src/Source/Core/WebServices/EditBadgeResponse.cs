using Newtonsoft.Json;
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Answer to the badge edit.
    /// </summary>
    public sealed class EditBadgeResponse : Response
    {
        [JsonProperty("data")]
        public Payloads.User.BadgeData BadgeData { get; set; }
    }
}
