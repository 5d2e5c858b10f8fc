/*
 * Turns each log call into one console line, filtered by a level mask. Plain logs go to standard
 * output; errors, warnings and exceptions go to standard error.
 */
using System;
using SYBEVAN.Logging;

namespace Neon.Debug
{
    /// <summary>
    /// Writes log entries to the console; the logger the engine falls back on when given none.
    /// </summary>
    public sealed class ConsoleLogger : ISBMLog
    {
        private LogLevel _logLevel = LogLevel.All;
        /// <summary>
        /// 0 means no user; any other value is written after the level.
        /// </summary>
        private int _userID;

        public void SetLogLevel(LogLevel level)
        {
            _logLevel = level;
        }

        public void SetUserID(int userID)
        {
            _userID = userID;
        }

        public void Log(string format, params object[] args)
        {
            Write(LogLevel.Log, format, args);
        }

        public void LogError(string format, params object[] args)
        {
            Write(LogLevel.Error, format, args);
        }

        public void LogWarning(string format, params object[] args)
        {
            Write(LogLevel.Warning, format, args);
        }

        public void LogException(Exception exception)
        {
            // Passing the exception as the single argument formats it through its ToString.
            Write(LogLevel.Exception, "{0}", new object[] { exception });
        }

        public void LogException(string format, params object[] args)
        {
            Write(LogLevel.Exception, format, args);
        }

        private void Write(LogLevel level, string format, object[] args)
        {
            // The level is tested as a bit flag against the mask, so a mask without Warning drops
            // every LogWarning call.
            if ((_logLevel & level) == 0) { return; }

            // Text without arguments is written as it is, so braces in it need no escaping.
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            // With user ID 7 a warning reads "[Warning] 7 text"; with 0 the ID is left out.
            string line = _userID != 0
                ? string.Format("[{0}] {1} {2}", level, _userID, text)
                : string.Format("[{0}] {1}", level, text);

            if (level == LogLevel.Log)
                Console.WriteLine(line);
            else
                Console.Error.WriteLine(line);
        }
    }
}
