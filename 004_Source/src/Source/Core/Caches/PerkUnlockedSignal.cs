/*
 * Declares a signal type whose payload is a single int.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.Caches
{
    public sealed class PerkUnlockedSignal : Signal<int>
    {
    }
}
