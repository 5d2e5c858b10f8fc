using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Fired when a request for a game (join, create, search) is sent to the backend.
    /// </summary>
    public sealed class RequestingGameSignal : Signal
    {
        public RequestingGameSignal()
        {
        }
    }
}
