using Neon.Core.Client;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries the client's status and the reason when a connection attempt fails.
    /// </summary>
    public sealed class ConnectionFailedSignal : Signal<ConnectionStatus, string> {}
}
