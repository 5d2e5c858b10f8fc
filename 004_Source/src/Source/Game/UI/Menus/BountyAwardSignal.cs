/*
 * A signal type with one int payload and no members of its own.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Menus
{
    public class BountyAwardSignal : Signal<int>
    {
    }
}
