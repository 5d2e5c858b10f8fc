/*
 * Nests an AuthPayload, holding a user id and token, under the JSON key auth.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    public sealed class UserDataPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload AuthPayload { get; set; }
    }
}
