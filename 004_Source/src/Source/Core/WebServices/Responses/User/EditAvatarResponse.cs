using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to the avatar edit.
    /// </summary>
    public sealed class EditAvatarResponse : Response
    {
        [JsonProperty("data")]
        public EditAvatarResponseData Data { get; set; }
    }
}
