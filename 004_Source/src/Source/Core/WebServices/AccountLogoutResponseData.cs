using Newtonsoft.Json;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Whether the ID login was ended.
    /// </summary>
    public sealed class AccountLogoutResponseData
    {
        [JsonProperty("logged_out")]
        public bool LoggedOut { get; set; }
    }
}
