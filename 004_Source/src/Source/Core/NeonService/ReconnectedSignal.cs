using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Has no payload; fired when the client has reconnected to the server.
    /// </summary>
    public sealed class ReconnectedSignal : Signal {}
}
