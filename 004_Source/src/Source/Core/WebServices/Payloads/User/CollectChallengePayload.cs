/*
 * Json.NET writes the player's credentials under "auth" and, under "data", a CollectChallengeData
 * whose single "id" field names the challenge being collected.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of collecting a finished challenge.
    /// </summary>
    public sealed class CollectChallengePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public CollectChallengeData Data { get; set; }
    }
}
