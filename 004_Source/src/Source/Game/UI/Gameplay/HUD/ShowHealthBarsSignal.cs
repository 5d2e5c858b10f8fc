/*
 * Declares a signal type, derived from Signal, whose payload is one bool.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class ShowHealthBarsSignal : Signal<bool> { }
}
