/*
 * Sends the player's credentials with the clan name to look up, under the keys auth and data.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Clan
{
    /// <summary>
    /// Body of the clan search.
    /// </summary>
    public sealed class SearchClanPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public SearchClanData Data { get; set; }
    }
}
