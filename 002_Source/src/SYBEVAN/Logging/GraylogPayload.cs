using Newtonsoft.Json;

namespace SYBEVAN.Logging
{
    /// <summary>
    /// Additional fields of a GrayLog message: the level, the stack trace and the user id.
    /// </summary>
    public sealed class GraylogPayload
    {
        public GraylogPayload(int level, string stackTrace, int userId)
        {
            Level = level;
            StackTrace = stackTrace;
            UserID = userId;
        }

        [JsonProperty("level")]
        public int Level { get; }

        [JsonProperty("stack_trace")]
        public string StackTrace { get; }

        [JsonProperty("user_id")]
        public int UserID { get; }
    }
}
