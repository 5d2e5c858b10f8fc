using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.Caches;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of saving the preferences kept on the server.
    /// </summary>
    public sealed class UserPreferencesPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public RemoteUserPreferences Data { get; set; }
    }
}
