using System;

namespace SYBEVAN.Logging
{
    /// <summary>
    /// Logging sink for the game; messages use string.Format-style format and args.
    /// </summary>
    public interface ISBMLog
    {
        /// <summary>
        /// Set the in game log level
        /// </summary>
        /// <param name="level"></param>
        void SetLogLevel(LogLevel level);

        /// <summary>
        /// Set the in game User ID
        /// </summary>
        /// <param name="userID"></param>
        void SetUserID(int userID);

        /// <summary>
        /// Submit a log.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void Log(string format, params object[] args);

        /// <summary>
        /// Submit an error.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void LogError(string format, params object[] args);

        /// <summary>
        /// Submit a warning
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void LogWarning(string format, params object[] args);

        /// <summary>
        /// Submit an exception.
        /// </summary>
        /// <param name="exception"></param>
        void LogException(Exception exception);

        /// <summary>
        /// Submit an exception.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void LogException(string format, params object[] args);
    }
}
