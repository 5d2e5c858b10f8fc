using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to changing the player's alias.
    /// </summary>
    public sealed class UserEditAliasResponse : Response
    {
        [JsonProperty("data")]
        public UserEditAliasResponseData Data { get; set; }
    }
}
