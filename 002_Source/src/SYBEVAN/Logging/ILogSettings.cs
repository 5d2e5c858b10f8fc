/*
 * Bit flags for log levels that combine bitwise; for example, Warning | Error is 0xA and All is
 * 0xF.
 */
using System;

namespace SYBEVAN.Logging
{
    [Flags]
    public enum LogLevel
    {
        Log = 0x1,
        Warning = 0x2,
        Exception = 0x4,
        Error = 0x8,
        All = Log | Warning | Exception | Error
    }

    public interface ILogSettings
    {
        LogLevel LogLevel { get; }
    }
}
