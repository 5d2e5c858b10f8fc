// Stand-in for Unity's Debug (the engine is not served by any registry): logs through unityLogger to the console; drawing calls do nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		private static readonly ILogHandler _defaultHandler = new ConsoleLogHandler();
		private static readonly Logger _logger = new Logger(_defaultHandler);

		public static ILogger unityLogger => _logger;

		/// <summary>
		/// Unity reports true only in the editor and in development builds, but this stub always
		/// reports true.
		/// </summary>
		public static bool isDebugBuild => true;

		internal static void Reset()
		{
			_logger.logHandler = _defaultHandler;
			_logger.logEnabled = true;
			_logger.filterLogType = LogType.Log;
		}

		public static void Log(object message) => _logger.Log(LogType.Log, message);

		public static void Log(object message, Object context) => _logger.Log(LogType.Log, message, context);

		public static void LogFormat(string format, params object[] args) => _logger.LogFormat(LogType.Log, format, args);

		public static void LogFormat(Object context, string format, params object[] args) => _logger.LogFormat(LogType.Log, context, format, args);

		public static void LogWarning(object message) => _logger.Log(LogType.Warning, message);

		public static void LogWarning(object message, Object context) => _logger.Log(LogType.Warning, message, context);

		public static void LogWarningFormat(string format, params object[] args) => _logger.LogFormat(LogType.Warning, format, args);

		public static void LogWarningFormat(Object context, string format, params object[] args) => _logger.LogFormat(LogType.Warning, context, format, args);

		public static void LogError(object message) => _logger.Log(LogType.Error, message);

		public static void LogError(object message, Object context) => _logger.Log(LogType.Error, message, context);

		public static void LogErrorFormat(string format, params object[] args) => _logger.LogFormat(LogType.Error, format, args);

		public static void LogErrorFormat(Object context, string format, params object[] args) => _logger.LogFormat(LogType.Error, context, format, args);

		public static void LogException(Exception exception) => _logger.LogException(exception, null);

		public static void LogException(Exception exception, Object context) => _logger.LogException(exception, context);

		public static void LogAssertion(object message) => _logger.Log(LogType.Assert, message);

		public static void Assert(bool condition)
		{
			if (!condition) _logger.Log(LogType.Assert, "Assertion failed");
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition) _logger.Log(LogType.Assert, message);
		}

		/// <summary>
		/// The DrawRay and DrawLine overloads do nothing in this stub, whereas Unity draws the line
		/// in the editor's Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir) { }

		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

		public static void DrawLine(Vector3 start, Vector3 end) { }

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

		/// <summary>
		/// This does nothing here, while in Unity it pauses the editor.
		/// </summary>
		public static void Break() { }
	}
}
