using System;
using System.Diagnostics;
using System.IO;

namespace SYBEVAN.Logging
{
    /// <summary>
    /// Class used to create log messages to a file on disk
    /// </summary>
    public sealed class FileLogger : IDisposable, ICoreLogger, ISBMLog
    {
        #region File Logging

        public static readonly string LogFileName = "Log.txt";

        public string LogFilePath
        {
            get { return m_logFilePath; }
        }

        private static string UserFormat = "{0} {1}";
        
        private FileStream   _fileStream;
        private StreamWriter _streamWriter;
        private string m_logFilePath = string.Empty;
        
        #endregion
        
        private LogLevel _logLevel;
        
        private int _userID;
        
        /// <summary>
        /// Initializes the instance of the file logging to the defined file name.
        /// </summary>
        /// <param name="logFolder">The folder in which to create the log file (appended to if a file already exists)</param>
        public FileLogger(string logFolder)
        {
            OpenFile(logFolder);
        }
        
        /// <summary>
        /// Closes the log file and releases its resources
        /// </summary>
        public void Dispose()
        {
            CloseFile();

            _streamWriter  = null;
            _fileStream    = null;
        }
        
        /// <summary>
        /// Sets the current LogLevel to the supplied value
        /// </summary>
        /// <param name="level">The level to set to log at</param>
        public void SetLogLevel(LogLevel level)
        {
            _logLevel = level;
        }
        
        /// <summary>
        /// Sets the UserID to the supplied value, it will be combined when logging
        /// </summary>
        /// <param name="userID"></param>
        public void SetUserID(int userID)
        {
            _userID = userID;
        }
        
        /// <summary>
        /// Each entry consists of a blank line, the local time, the level, the message and the full
        /// current stack trace. It is flushed at once so that a crash does not lose it.
        /// </summary>
        private void WriteLine(LogLevel logType, object context, string format, params object[] args)
        {
            if (_streamWriter == null)
                return;

            _streamWriter.WriteLine(string.Empty);
            _streamWriter.WriteLine(DateTime.Now);
            _streamWriter.WriteLine(logType);
            // The message is formatted only when arguments are given, so a message with literal
            // braces and no arguments does not throw.
            _streamWriter.WriteLine(args != null && args.Length > 0 ? string.Format(format, args) : format);
            _streamWriter.WriteLine(Environment.StackTrace);
            _streamWriter.Flush();
        }
        
        private void WriteLine(Exception exception, object context)
        {
            if (_streamWriter == null)
                return;

            _streamWriter.WriteLine(string.Empty);
            _streamWriter.WriteLine(DateTime.Now);
            _streamWriter.WriteLine(exception.Message);
            _streamWriter.WriteLine(exception.StackTrace);
            _streamWriter.WriteLine(Environment.StackTrace);
            _streamWriter.Flush();
        }

        #region Logging
        
        /// <summary>
        /// Logs the formatted message with the supplied LogType, Object Context and format args.
        /// </summary>
        /// <param name="format">The message template</param>
        /// <param name="args">The format args</param>
        public void LogFormat(LogLevel logType, object context, string format, params object[] args)
        {
            // This prefixes the user id. If the message itself contains braces, they are treated
            // as format items by String.Format here, and again when args are applied.
            format = String.Format(UserFormat, _userID, format);
            WriteLine(logType, context, format, args);
        }
        
        /// <summary>
        /// Logs an exception (Including the stack trace) with the associated result object context
        /// </summary>
        /// <param name="exception">The exception to log</param>
        /// <param name="context">The context of the exception</param>
        public void LogException(Exception exception, object context)
        {
            // Each level is a flag. A message is written only when all of its bits are set in
            // _logLevel. The level defaults to none, so nothing is logged until SetLogLevel is
            // called.
            if ((_logLevel & LogLevel.Exception) != LogLevel.Exception)
                return;
            
            WriteLine(exception, context);
        }

        public void Log(String format, params object[] args)
        {
            if ((_logLevel & LogLevel.Log) != LogLevel.Log)
                return;
            
            LogFormat(LogLevel.Log, null, format, args);
        }

        public void LogError(String format, params object[] args)
        {
            if ((_logLevel & LogLevel.Error) != LogLevel.Error)
                return;
            
            LogFormat(LogLevel.Error, null, format, args);
        }

        public void LogWarning(String format, params object[] args)
        {
            if ((_logLevel & LogLevel.Warning) != LogLevel.Warning)
                return;
            
            LogFormat(LogLevel.Warning, null, format, args);
        }

        public void LogException(Exception exception)
        {
            if ((_logLevel & LogLevel.Exception) != LogLevel.Exception)
                return;
            
            // The exception text is passed as a format string with no arguments, so its braces are
            // never interpreted in WriteLine.
            LogFormat(LogLevel.Exception, null, exception.ToString());
        }

        public void LogException(String format, params object[] args)
        {
            if ((_logLevel & LogLevel.Exception) != LogLevel.Exception)
                return;
            
            LogFormat(LogLevel.Exception, null, format, args);
        }
        #endregion

        #region File Operations
        
        /// <summary>
        /// Closes the current log file
        /// </summary>
        public void CloseFile()
        {
            if (_streamWriter != null)
            {
                _streamWriter.Flush();
                _streamWriter.Close();
                _streamWriter.Dispose();
            }

            if (_fileStream != null)
            {
                // The writer's Close already closes the stream it wraps, so this second close has
                // no further effect.
                _fileStream.Close();
            }
        }

        /// <summary>
        /// Opens the log file in the supplied folder, appending to it if it already exists.
        /// </summary>
        /// <param name="logFolder">The log folder to open a log file in</param>
        public void OpenFile(string logFolder)
        {
            string folder = logFolder;

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Log files always go into the given folder, which is created if it is missing. All
            // instances share the file name "Log.txt".
            m_logFilePath = Path.Combine(folder, LogFileName);

            if (File.Exists(m_logFilePath))
            {
                // An existing log is appended to in place, never truncated.
                _fileStream = new FileStream(m_logFilePath, FileMode.Append, FileAccess.Write, FileShare.Write);
            }
            else
            {
                _fileStream = new FileStream(m_logFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            }

            _streamWriter = new StreamWriter(_fileStream);
        }
        #endregion
    }
}
