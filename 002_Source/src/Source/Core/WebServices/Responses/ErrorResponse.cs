/*
 * Carries an API error as a platform code, a message and nested debug detail.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses
{
    [Serializable]
    public sealed class ErrorResponse
    {
        [JsonProperty("platform_code")]
        public int PlatformCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("debug")]
        public DebugErrorResponse Debug { get; set; }

        /// <summary>
        /// Returns the object serialized back to JSON, with the nested debug detail included.
        /// </summary>
        public override string ToString() { return JsonConvert.SerializeObject(this); }
    }
}
