using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Clan
{
    /// <summary>
    /// Body of editing the player's clan; the name is changed by its own call.
    /// </summary>
    public sealed class EditClanPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public EditClanData Data { get; set; }
    }
}
