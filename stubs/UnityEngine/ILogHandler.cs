// Stand-in for Unity's ILogHandler (the engine is not served by any registry): where Debug's messages go.
using System;

namespace UnityEngine
{
	public interface ILogHandler
	{
		void LogFormat(LogType logType, Object context, string format, params object[] args);

		void LogException(Exception exception, Object context);
	}
}
