namespace SYBEVAN.Logging
{
    /// <summary>
    /// A logger that writes to an outside sink (a file, GrayLog); UnityLogger forwards to one and
    /// passes on its log level and user id through SetLogLevel and SetUserID.
    /// </summary>
    public interface ICoreLogger : ISBMLog
    {
    }
}
