using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Has no payload; fired when the client starts to reconnect after losing the server.
    /// </summary>
    public sealed class ReconnectingSignal : Signal {}
}
