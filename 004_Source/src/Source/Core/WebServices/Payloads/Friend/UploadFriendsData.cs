using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Friend
{
    /// <summary>
    /// The friends' platform IDs and the platform they belong to.
    /// </summary>
    public sealed class UploadFriendsData
    {
        [JsonProperty("friend_ids")]
        public ulong[] FriendIDs { get; set; }

        [JsonProperty("platform_type")]
        public string PlatformType { get; set; }
    }
}
