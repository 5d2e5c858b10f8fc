using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Clan
{
    /// <summary>
    /// Body of renaming the player's clan.
    /// </summary>
    public sealed class EditClanNamePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public EditClanNameData Data { get; set; }
    }
}
