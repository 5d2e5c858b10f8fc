using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// The alias now set, or that it was refused as a bad word.
    /// </summary>
    public sealed class UserEditAliasResponseData
    {
        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("bad_word")]
        public bool BadWord { get; set; }
    }
}
