using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Friend
{
    /// <summary>
    /// The room and the friends invited to it.
    /// </summary>
    public sealed class GameInviteData
    {
        [JsonProperty("room_id")]
        public int RoomID { get; set; }

        [JsonProperty("friend_ids")]
        public int[] FriendIDs { get; set; }
    }
}
