/*
 * Request body for a user search, serialized as an "auth" object beside a "data" object of type
 * SearchUserData.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of the user search.
    /// </summary>
    public sealed class SearchUserPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public SearchUserData Data { get; set; }
    }
}
