using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The avatar to equip.
    /// </summary>
    public sealed class EditAvatarData
    {
        [JsonProperty("avatar_id")]
        public int AvatarID { get; set; }
    }
}
