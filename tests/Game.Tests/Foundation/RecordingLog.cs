using System;
using System.Collections.Generic;
using SYBEVAN.Logging;

namespace Game.Tests.Foundation
{
    /// <summary>
    /// Keeps what the code under test logs, formatted.
    /// </summary>
    internal sealed class RecordingLog : ISBMLog
    {
        public readonly List<string> Errors = new List<string>();
        public readonly List<string> Warnings = new List<string>();

        /// <summary>
        /// string.Format runs only when arguments are passed, so a message with literal braces and
        /// no arguments is kept as written instead of throwing FormatException.
        /// </summary>
        private static string Format(string format, object[] args) => args != null && args.Length > 0 ? string.Format(format, args) : format;

        public void SetLogLevel(LogLevel level) { }
        public void SetUserID(int userID) { }
        /// <summary>
        /// Plain log lines are dropped; tests assert only on errors and warnings.
        /// </summary>
        public void Log(string format, params object[] args) { }
        public void LogError(string format, params object[] args) => Errors.Add(Format(format, args));
        public void LogWarning(string format, params object[] args) => Warnings.Add(Format(format, args));
        /// <summary>
        /// Only the exception's message is kept, in the same list as errors.
        /// </summary>
        public void LogException(Exception exception) => Errors.Add(exception.Message);
        public void LogException(string format, params object[] args) => Errors.Add(Format(format, args));
    }
}
