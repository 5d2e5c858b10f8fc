using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// The avatar now equipped.
    /// </summary>
    public sealed class EditAvatarResponseData
    {
        [JsonProperty("avatar_id")]
        public int AvatarID { get; set; }
    }
}
