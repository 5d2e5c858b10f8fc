using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Friend
{
    /// <summary>
    /// Body of sending the platform friends list.
    /// </summary>
    public sealed class UploadFriendsPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public UploadFriendsData Data { get; set; }
    }
}
