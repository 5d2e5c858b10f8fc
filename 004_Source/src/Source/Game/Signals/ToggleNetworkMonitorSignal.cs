/*
 * Declares a dependency-injection signal whose payload is a single bool.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.Signals
{
    public class ToggleNetworkMonitorSignal: Signal<bool>
    {
    }
}
