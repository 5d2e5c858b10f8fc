/*
 * Carries a user id and a user token under the JSON keys user_id and user_token.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{ 
    public sealed class AuthPayload : Payload
    {
        [JsonProperty("user_id")]
        public int UserID { get; set; }

        [JsonProperty("user_token")]
        public String UserToken { get; set; }
    }
}
