using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Fired with the backend's error message when a request for a game fails.
    /// </summary>
    public sealed class RequestingGameFailedSignal : Signal<string>
    {
        public RequestingGameFailedSignal()
        {
        }
    }
}
