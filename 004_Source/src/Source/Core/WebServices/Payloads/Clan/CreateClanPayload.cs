/*
 * Wraps the player's credentials and the new clan's fields as one request body under the keys auth
 * and data.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Clan
{
    /// <summary>
    /// Body of creating a clan.
    /// </summary>
    public sealed class CreateClanPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public CreateClanData Data { get; set; }
    }
}
