/*
 * A signal carrying the gore on/off setting, which Ragdoll listens to.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.Objects
{
    public sealed class ShowGoreSignal : Signal<bool>
    {
    }
}
