using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Responses.Friend
{
    /// <summary>
    /// The other player of the friendship.
    /// </summary>
    public sealed class RequestFriendResponseData
    {
        [JsonProperty("friend_id")]
        public int FriendID { get; set; }

        [JsonProperty("profile")]
        public ProfileData Profile { get; set; }
    }
}
