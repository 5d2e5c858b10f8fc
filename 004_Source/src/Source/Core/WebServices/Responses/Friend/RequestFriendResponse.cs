using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Friend
{
    /// <summary>
    /// Answer to a friend request, acceptance, denial or removal.
    /// </summary>
    public sealed class RequestFriendResponse : Response
    {
        [JsonProperty("data")]
        public RequestFriendResponseData Data { get; set; }
    }
}
