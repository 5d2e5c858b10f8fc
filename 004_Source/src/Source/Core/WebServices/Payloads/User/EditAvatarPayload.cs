/*
 * Request body for equipping an avatar, serialized as an "auth" object beside a "data" object
 * holding the avatar ID.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of the avatar edit.
    /// </summary>
    public sealed class EditAvatarPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public EditAvatarData Data { get; set; }
    }
}
