/*
 * Sends a list of ServerAuthenticateUserData entries under the JSON key data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    public sealed class ServerAuthenticateUserPayload : Payload
    {
        [JsonProperty("data")]
        public List<ServerAuthenticateUserData> Data { get; set; }
    }
}
