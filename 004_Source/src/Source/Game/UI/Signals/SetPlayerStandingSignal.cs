/*
 * Declares a signal type that carries a string, named for setting a player's standing.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Signals
{
    public sealed class SetPlayerStandingSignal : Signal<string> {}
}
