// Stand-in for Unity's default log handler (the engine is not served by any registry): writes to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
	internal sealed class ConsoleLogHandler : ILogHandler
	{
		private static readonly object _lock = new object();

		public void LogFormat(LogType logType, Object context, string format, params object[] args)
		{
			string message = args == null || args.Length == 0 ? format : string.Format(format, args);
			Write(logType, message, string.Empty);
		}

		public void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty);
		}

		private static void Write(LogType logType, string message, string stackTrace)
		{
			lock (_lock)
			{
				if (logType == LogType.Log)
				{
					Console.WriteLine(message);
				}
				else
				{
					Console.WriteLine("[" + logType + "] " + message);
					if (!string.IsNullOrEmpty(stackTrace)) Console.WriteLine(stackTrace);
				}
			}
			Application.RaiseLogMessage(message, stackTrace, logType);
		}
	}
}
