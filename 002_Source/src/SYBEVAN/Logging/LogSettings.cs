using System;

namespace SYBEVAN.Logging
{
    /// <summary>
    /// Logging part of the build settings: the level, and where GrayLog messages go.
    /// </summary>
    [Serializable]
    public sealed class LogSettings : ILogSettings
    {
        /// <summary>
        /// GrayLog facility the messages are sent under
        /// </summary>
        public string Facility { get; set; }

        /// <summary>
        /// GrayLog host name or address
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// GrayLog UDP port
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Levels that are logged (flags)
        /// </summary>
        public LogLevel LogLevel { get; set; }

        /// <summary>
        /// Whether GrayLog messages carry the stack trace
        /// </summary>
        public bool PrintStackTrace { get; set; }
    }
}
