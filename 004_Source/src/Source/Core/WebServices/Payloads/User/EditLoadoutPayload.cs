using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of the loadout edit: the loadout and its two weapons.
    /// </summary>
    public sealed class EditLoadoutPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public LoadoutData Data { get; set; }
    }
}
