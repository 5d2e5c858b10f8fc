using System;
using System.Net.Sockets;
using Arebis.Logging.GrayLog;

namespace SYBEVAN.Logging
{
    /// <summary>
    /// Class used to create log messages that gets forwarded to a GrayLog system over UDP
    /// </summary>
    public sealed class GrayLogLogger : IDisposable, ICoreLogger, ISBMLog
    {
        #region Private Data Members

        private GrayLogUdpClient _logger;
        private LogLevel         _logLevel;
        private bool             _printStackTrace;
        private bool             _disposed;
        private int              _userID;
        
        #endregion
        
        #region Lifetime Functions
        
        /// <summary>
        /// Creates a logger that forwards log events to a GrayLog system via UDP when logging
        /// </summary>
        public GrayLogLogger(LogSettings logSettings)
        {
            if (logSettings != null)
            {
                try
                {
                    // Host resolution or socket errors are swallowed. _logger then stays null,
                    // every log call becomes a no-op, and the level stays at none.
                    _logger             = new GrayLogUdpClient(logSettings.Facility, logSettings.Host, logSettings.Port, 512, 0);

                    _logLevel           = logSettings.LogLevel;
                    _printStackTrace    = logSettings.PrintStackTrace;
                }
                catch (SocketException)
                {
                }
            }
        }
        
        public void Dispose() 
        {
            _logger?.Dispose();

            _disposed = true;
        }
        
        #endregion
        
        #region Logging Functions
        
        /// <summary>
        /// Logs an event with the LogLevel.Log flag.
        /// </summary>
        /// <param name="format">The format message that gets logged</param>
        /// <param name="args">The message format args</param>
        public void Log(String format, params object[] args)
        {
            LogFormat(LogLevel.Log, format, args);
        }
        
        /// <summary>
        /// Logs an event with the LogLevel.Error flag.
        /// </summary>
        /// <param name="format">The format message that gets logged</param>
        /// <param name="args">The message format args</param>
        public void LogError(String format, params object[] args)
        {
            LogFormat(LogLevel.Error, format, args);
        }
        
        /// <summary>
        /// Logs an event with the LogLevel.Warning flag.
        /// </summary>
        /// <param name="format">The format message that gets logged</param>
        /// <param name="args">The message format args</param>
        public void LogWarning(String format, params object[] args)
        {
            LogFormat(LogLevel.Warning, format, args);
        }
        
        /// <summary>
        /// Logs an event with the LogLevel.Error flag.
        /// </summary>
        /// <param name="format">The format message that gets logged</param>
        /// <param name="args">The message format args</param>
        public void LogException(String format, params object[] args)
        {
            // Formatted exception messages are sent with the Error level, so they are filtered by
            // the Error flag and not by Exception.
            LogFormat(LogLevel.Error, format, args);
        }
        
        /// <summary>
        /// Logs an exception with the LogLevel.Exception flag.
        /// </summary>
        /// <param name="exception">The exception whose message gets logged</param>
        public void LogException(Exception exception)
        {
            if (this._logger != null
                && (_logLevel & LogLevel.Exception) == LogLevel.Exception
                && exception != null
                && !_disposed)
            {
                // Only the message is sent, with no stack trace, whatever the value of
                // _printStackTrace.
                _logger.Send(exception.Message, null, new GraylogPayload((int)LogLevel.Exception, String.Empty, _userID));
            }
        }
        
        #endregion
        
        #region Public Functions
        
        /// <summary>
        /// Sets the current LogLevel to the supplied value
        /// </summary>
        /// <param name="level">The level to set to log at</param>
        public void SetLogLevel(LogLevel level)
        {
            _logLevel = level;
        }
        
        /// <summary>
        /// Sets the UserID to the supplied value
        /// </summary>
        /// <param name="userID">The user id to add to all subsequent log messages</param>
        public void SetUserID(int userID)
        {
            _userID = userID;
        }
        
        #endregion

        #region Private Members
        
        /// <summary>
        /// Logs a formatted message to the graylog server via UDP
        /// </summary>
        /// <param name="formattedMessage">The message to log (gets printed as a title)</param>
        /// <param name="logLevel">The flags of log event being logged</param>
        /// <param name="args">Any format args</param>
        private void LogFormat(LogLevel logLevel, string formattedMessage, params object[] args)
        {
            // Every failure, including a bad format string or a send error, is swallowed so that
            // logging never throws into game code.
            try
            {
                if (this._logger != null
                    && !_disposed
                    && (_logLevel & logLevel) == logLevel)
                {
                    String stackTrace = null;
                    
                    if (_printStackTrace)
                    {
                        stackTrace = Environment.StackTrace;
                    }

                    if (args != null && args.Length > 0)
                    {
                        _logger.Send(String.Format(formattedMessage, args), null, new GraylogPayload((int)logLevel, stackTrace, _userID));
                    }
                    else
                    {
                        _logger.Send(formattedMessage, null, new GraylogPayload((int)logLevel, stackTrace, _userID));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        #endregion
    }
}
