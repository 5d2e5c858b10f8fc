/*
 * Holds one log entry: its Unity log type, message text and stack trace.
 */
using UnityEngine;

namespace Source.Core.Debugging
{
    public struct LogMessage
    {
        public LogType Type;
        public string LogString;
        public string StackTrace;
    }
}
