/*
 * Holds the debug detail nested inside an error: the line, file and class where it was raised, and
 * a trace as an array of strings.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses
{
    [Serializable]
    public sealed class DebugErrorResponse
    {
        [JsonProperty("line")]
        public int Line { get; set; }

        [JsonProperty("file")]
        public string File { get; set; }

        [JsonProperty("class")]
        public string Class { get; set; }

        [JsonProperty("trace")]
        public string[] Trace { get; set; }
    }
}
