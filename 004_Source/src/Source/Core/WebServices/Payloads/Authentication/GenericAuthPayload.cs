using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// Body of the calls that need only the player's credentials.
    /// </summary>
    public sealed class GenericAuthPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
