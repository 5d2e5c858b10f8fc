/*
 * Request body for showing a badge, serialized as an "auth" object beside a "data" object holding
 * the badge ID.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of the badge edit.
    /// </summary>
    public sealed class EditBadgePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public BadgeData Data { get; set; }
    }
}
