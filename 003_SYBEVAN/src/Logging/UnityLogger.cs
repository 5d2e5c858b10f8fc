using SYBEVAN.DependencyInjection.Containers;
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace SYBEVAN.Logging
{
	/// <summary>
	/// Custom Unity <see cref="ILogHandler"/> for handling custom logging onto the Unity Console
	/// </summary>
	public sealed class UnityLogger : ISBMLog
	{
		// Private Readonly Members
		// -------------------------
		/// <summary>
		/// Unity Debug's own <see cref="ILogHandler"/>
		/// </summary>
		private readonly ILogHandler _unityLogHandler = Debug.unityLogger.logHandler;

		/// <summary>
		/// Custom <see cref="ICoreLogger"/> for forwarding logging onto other sources.
		/// </summary>
		private ISBMLog _logger;

		/// <summary>
		/// Format for injecting the userID onto the beggining of the string.
		/// </summary>
		private static string UserFormat = "{0} {1}";

		/// <summary>
		/// Regex for replacement special character from passed in format strings
		/// </summary>
		private static readonly string SpecialCharacterRegex = @"\[|\{|\]|\}";

		private LogLevel _logLevel;
		private int _userID;

		// Constructor
		// ------------
		/// <summary>
		/// Default constructor for using Unity Debug Logging
		/// </summary>
		/// <param name="logSettings">Settings supplying the log level, if any</param>
		/// <param name="logger">Optional Core Library Logger for assigning logger for forwarding onto other sources if any - <b>OPTIONAL</b></param>
		public UnityLogger(LogSettings logSettings, ICoreLogger logger = null)
		{
			// Each construction replaces the Container's global logger, so the last UnityLogger
			// built is the one in use.
			Container.Logger = this;

			if (logSettings != null)
			{
				this._logLevel = logSettings.LogLevel;
			}

			this._logger = logger;
		}

		public UnityLogger(LogLevel logLevel)
		{
			Container.Logger = this;

			this._logLevel = logLevel;
		}

		#region ISBMLog
		public void LogException(Exception exception)
		{
			// Forwarding does not depend on the level; _logLevel filters only what reaches the
			// Unity console.
			if (_logger != null)
			{
				_logger.LogException(exception);
			}

			// The level is tested bitwise, so one value can enable several outputs at once.
			if (_unityLogHandler != null && (_logLevel & LogLevel.Exception) == LogLevel.Exception)
			{
				_unityLogHandler.LogException(exception, null);
			}
		}

		public void Log(string format, params object[] args)
		{
			if (_logger != null)
			{
				_logger.Log(format, args);
			}

			if (_unityLogHandler != null && (_logLevel & LogLevel.Log) == LogLevel.Log)
			{
				if (args != null && args.Length > 0)
				{
					// The format is inserted as an argument, so its braces survive. For example,
					// user 42 with "Hit {0}" becomes "42 Hit {0}", and Unity then fills in args.
					_unityLogHandler.LogFormat(LogType.Log, null, string.Format(UserFormat, _userID, format), args);
				}
				else
				{
					// if we don't strip special characters, unity will interupt it with 'Object Reference required error'
					string fmt = Regex.Replace(format, SpecialCharacterRegex, string.Empty);

					_unityLogHandler.LogFormat(LogType.Log, null, string.Format(UserFormat, _userID, fmt), args);
				}
			}
		}

		public void LogError(string format, params object[] args)
		{
			if (_logger != null)
			{
				_logger.LogError(format, args);
			}

			if (_unityLogHandler != null && (_logLevel & LogLevel.Error) == LogLevel.Error)
			{
				if (args != null && args.Length > 0)
				{
					_unityLogHandler.LogFormat(LogType.Error, null, string.Format(UserFormat, _userID, format), args);
				}
				else
				{
					// if we don't strip special characters, unity will interupt it with 'Object Reference required error'
					string fmt = Regex.Replace(format, SpecialCharacterRegex, string.Empty);

					_unityLogHandler.LogFormat(LogType.Error, null, string.Format(UserFormat, _userID, fmt), args);
				}
			}
		}

		public void LogWarning(string format, params object[] args)
		{
			if (_logger != null)
			{
				_logger.LogWarning(format, args);
			}

			if (_unityLogHandler != null && (_logLevel & LogLevel.Warning) == LogLevel.Warning)
			{
				if (args != null && args.Length > 0)
				{
					_unityLogHandler.LogFormat(LogType.Warning, null, string.Format(UserFormat, _userID, format), args);
				}
				else
				{
					// if we don't strip special characters, unity will interupt it with 'Object Reference required error'
					string fmt = Regex.Replace(format, SpecialCharacterRegex, string.Empty);

					_unityLogHandler.LogFormat(LogType.Warning, null, string.Format(UserFormat, _userID, fmt), args);
				}
			}
		}

		public void LogException(string format, params object[] args)
		{
			if (_logger != null)
			{
				_logger.LogException(format, args);
			}

			if (_unityLogHandler != null && (_logLevel & LogLevel.Exception) == LogLevel.Exception)
			{
				if (args != null && args.Length > 0)
				{
					_unityLogHandler.LogFormat(LogType.Exception, null, string.Format(UserFormat, _userID, format), args);
				}
				else
				{
					// Without args, every square and curly bracket is stripped. For example,
					// "Loaded {map} [ok]" is logged as "Loaded map ok".
					string fmt = Regex.Replace(format, SpecialCharacterRegex, string.Empty);

					_unityLogHandler.LogFormat(LogType.Exception, null, string.Format(UserFormat, _userID, fmt), args);
				}
			}
		}

		public void SetLogLevel(LogLevel level)
		{
			// The same level is also passed on to the forwarded logger.
			_logLevel = level;

			if (_logger != null)
			{
				_logger.SetLogLevel(level);
			}
		}

		public void SetUserID(int userID)
		{
			// The ID is read on every call, so only later messages carry the new prefix. Until
			// this is called, the prefix is 0.
			_userID = userID;

			if (_logger != null)
			{
				_logger.SetUserID(_userID);
			}
		}
		#endregion
	}
}
