// Stand-in for Unity's ILogger (the engine is not served by any registry): Debug.unityLogger's interface.
using System;

namespace UnityEngine
{
	public interface ILogger : ILogHandler
	{
		ILogHandler logHandler { get; set; }

		bool logEnabled { get; set; }

		LogType filterLogType { get; set; }

		bool IsLogTypeAllowed(LogType logType);

		void Log(LogType logType, object message);

		void Log(LogType logType, object message, Object context);

		void Log(object message);

		void Log(string tag, object message);

		void LogWarning(string tag, object message);

		void LogError(string tag, object message);

		void LogFormat(LogType logType, string format, params object[] args);

		void LogException(Exception exception);
	}
}
