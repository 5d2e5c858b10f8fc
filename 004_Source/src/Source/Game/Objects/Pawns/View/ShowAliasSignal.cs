/*
 * A signal type that carries one bool value and adds nothing to its base.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.Objects.Pawns.View
{
    public sealed class ShowAliasSignal : Signal<bool>
    {
    }
}
