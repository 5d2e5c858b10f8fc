using Neon.Core.Client;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries the client's status and the reason when the connection to the match server ends.
    /// </summary>
    public sealed class DisconnectedSignal : Signal<ConnectionStatus, string> {}
}
