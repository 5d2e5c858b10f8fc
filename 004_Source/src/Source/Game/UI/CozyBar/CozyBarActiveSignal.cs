/*
 * Sealed signal subclass with a bool payload, adding no members of its own.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.CozyBar {
    public sealed class CozyBarActiveSignal : Signal<bool> { }
}
