/*
 * Request body for equipping a perk, serialized as an "auth" object beside a "data" object holding
 * the perk ID.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of the perk edit.
    /// </summary>
    public sealed class EditPerkPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public EditPerkData Data { get; set; }
    }
}
