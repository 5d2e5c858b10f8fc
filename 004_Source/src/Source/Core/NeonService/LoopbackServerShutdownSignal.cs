using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// True when the user stopped the loopback server, false when it shut down on its own.
    /// </summary>
    public sealed class LoopbackServerShutdownSignal : Signal<bool> {}
}
