/*
 * Signal type carrying one int payload; it adds no members of its own.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay
{
    public sealed class PlayerHealthChangedSignal : Signal<int>
    {

    }
}
